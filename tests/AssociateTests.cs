/*
 * xUnit tests that drive the NoteAction module's Associate action end to end. Each test gets a new
 * class instance, a new empty Server and a handler on the default module that records ItemUpdated
 * events. The Associate helper then raises the action on account 10 while a timer answers open
 * modal forms and records their captions. The assertions check which captions appeared, which
 * ItemRelation and ItemNew rows were stored and which notes were reported.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster;
using PELDEBEX.ServerCluster.Call;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Client.Note.Action.Tests
{
    public class AssociateTests
    {
        private readonly BaseClass m_module = new NoteAction();
        private readonly List<string> m_captions = new List<string>();
        private readonly List<ItemUpdatedEventArgs<NewNoteEventArgs>> m_updated = new List<ItemUpdatedEventArgs<NewNoteEventArgs>>();

        public AssociateTests()
        {
            // Test 1 checks this id as the stored ItemNew UserId.
            Global.Global.LoginUserId = 7;
            // The server is static, so replacing it here keeps tables from leaking between tests.
            ServerProvider.Server = new Server();
            // DefaultModule is static and this key is reused, so each new instance's handler
            // replaces the previous one and events land in this instance's list.
            ModuleInfoCollection.DefaultModule.AddSupportedAction("Default.EventKeys.ItemUpdated", (key, sender, e) =>
            {
                m_updated.Add((ItemUpdatedEventArgs<NewNoteEventArgs>)e);
                return null;
            });
        }

        private static NewNoteEventArgs NewNote(int id)
        {
            return new NewNoteEventArgs { Note = new ServerCluster.Note.Note { Id = id, Subject = "Note " + id }, ItemId = id };
        }

        // Raises the action on account 10; each message box is recorded and answered.
        private void Associate(DialogResult answer, IEntityItem parent, params NewNoteEventArgs[] notes)
        {
            // This is a WinForms timer, so its ticks run only while a message loop pumps, such as
            // the modal loop of an open box, and it fires every 50 ms.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Only forms still unanswered are taken, so a box whose DialogResult is already
                // set is not recorded twice before it closes; ToList copies the forms first
                // because closing them changes OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                {
                    m_captions.Add(box.Text);
                    box.DialogResult = answer;
                }
            };
            timer.Start();
            var account = new EntityItem { EntityType = EntityType.Account, Id = 10, Name = "Acme" };
            m_module.RaiseSupportedEvent("Note.Action.SupportedKeys.Associate", null,
                new AssociateEventArgs { Entity = account, Parent = parent, Notes = notes });
            // The action runs to its end before this line, so disposing here stops the answering.
            timer.Dispose();
        }

        /// <summary>
        /// Every check is for an Email relation in the Incoming direction.
        /// </summary>
        private static bool Linked(EntityType type, int id, int noteId)
        {
            return ServerProvider.Server.ItemRelationDB.Contains(type, id, ItemType.Email, noteId, ItemDirection.Incoming);
        }

        [Fact]
        public void LinksNoteToAccountAndMarksItKnown()
        {
            var note = NewNote(1);
            Associate(DialogResult.Yes, null, note);

            // One question (Message.15) is asked; answering Yes links the note, marks it known,
            // writes one ItemNew row and reports the same note instance in a single Remove update.
            Assert.Equal(new[] { LanguageService.GetString("Common.Message.15") }, m_captions);
            Assert.True(Linked(EntityType.Account, 10, 1) && note.IsKnown);
            var itemNew = Assert.Single(ServerProvider.Server.ItemNewDB.Rows);
            Assert.True(itemNew.UserId == 7 && itemNew.ItemId == 1 && itemNew.IsKnown);
            var updated = Assert.Single(m_updated);
            Assert.Equal(Framework.Default.Types.ItemUpdatedType.Remove, updated.Type);
            Assert.Same(note, Assert.Single(updated.Items));
        }

        [Fact]
        public void AnsweringNoStoresAndRaisesNothing()
        {
            // Answering No asks once for both notes and leaves both tables and the updates empty.
            Associate(DialogResult.No, null, NewNote(1), NewNote(2));

            Assert.Single(m_captions);
            Assert.Empty(ServerProvider.Server.ItemRelationDB.Rows);
            Assert.Empty(ServerProvider.Server.ItemNewDB.Rows);
            Assert.Empty(m_updated);
        }

        [Fact]
        public void ContactParentStoresTwoRelations()
        {
            // With a contact parent, each note is linked to both the parent and the account,
            // giving 2 rows for 1 note.
            Associate(DialogResult.Yes, new EntityItem { EntityType = EntityType.Contact, Id = 20, Name = "Ann" }, NewNote(1));

            Assert.Equal(2, ServerProvider.Server.ItemRelationDB.Rows.Count);
            Assert.True(Linked(EntityType.Contact, 20, 1) && Linked(EntityType.Account, 10, 1));
        }

        [Fact]
        public void SeveralNotesAskOnceAndAllAreLinked()
        {
            Associate(DialogResult.Yes, null, NewNote(1), NewNote(2));

            Assert.Single(m_captions);
            Assert.True(Linked(EntityType.Account, 10, 1) && Linked(EntityType.Account, 10, 2));
            // The single update lists both notes in the order they were given.
            Assert.Equal(new[] { 1, 2 }, Assert.Single(m_updated).Items.Select(n => n.ItemId));
        }

        [Fact]
        public void AlreadyLinkedNoteIsWarnedAndSkipped()
        {
            // This pre-inserted relation makes note 1 already linked to account 10.
            ServerProvider.Server.ItemRelationDB.Insert(new ItemRelation(EntityType.Account, 10, ItemType.Email, 1, ItemDirection.Incoming));
            var linked = NewNote(1);
            Associate(DialogResult.Yes, null, linked, NewNote(2));

            // The question comes first, then the Message.14 warning about the linked note; only
            // note 2 adds a row (1 old + 1 new = 2), note 1 stays not known and the update holds
            // only note 2.
            Assert.Equal(new[] { LanguageService.GetString("Common.Message.15"), LanguageService.GetString("Common.Message.14") }, m_captions);
            Assert.Equal(2, ServerProvider.Server.ItemRelationDB.Rows.Count);
            Assert.False(linked.IsKnown);
            Assert.Equal(2, Assert.Single(Assert.Single(m_updated).Items).ItemId);
        }
    }
}
