/*
 * Links a batch of notes to an entity in a background worker, asking the user once per batch and
 * recording which notes were newly linked. NoteAction registers a handler for the associate key,
 * and the handler builds an AssociateWorker and runs it with the main form. The worker's _Run
 * resets its flags, then calls Associate for each note until the user declines or cancels.
 * Associate builds one or two ItemRelation rows, inserts any that are missing and marks the note
 * as known. Finally _Run raises an ItemUpdated event listing the linked notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PELDEBEX.Client;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Note;
using PELDEBEX.ServerCluster.Call;
  
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;

using log4net;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Attributes;
 
namespace PELDEBEX.Client.Note.Action
{
    public class AssociateWorker : AsyncWorker<AssociateEventArgs, IList<NewNoteEventArgs>>
    {
        /// <summary>
        /// Kept only so it can be passed as the source of the ItemUpdated event raised at the end
        /// of a run.
        /// </summary>
        private object m_sender;
        private AssociateEventArgs m_associateArgs;
        /// <summary>
        /// True until the first Associate call of a run has shown the confirmation dialog, so a
        /// batch gets one prompt, not one per note.
        /// </summary>
        private bool m_ifConfirmLink;
        /// <summary>
        /// Holds the user's answer to the prompt; once false, _Run skips every remaining note.
        /// </summary>
        private bool m_ifAssociate;

        /// <summary>
        /// The newly associated records
        /// </summary>
        private readonly List<NewNoteEventArgs> m_updateList = new List<NewNoteEventArgs>();
        public AssociateWorker(object sender)
        {
            m_sender = sender;
        }
        /// <summary>
        /// A null argument returns an empty list and raises no event.
        /// </summary>
        protected override IList<NewNoteEventArgs> _Run(AssociateEventArgs param)
        {
            if (param == null) return new List<NewNoteEventArgs>();
            m_associateArgs = param;
            // Both flags are reset here so each run asks again, whatever the answer was in an
            // earlier run.
            m_ifConfirmLink = true;
            m_ifAssociate = true;
            // Example: with three notes and "No" at the prompt, m_ifAssociate turns false on the
            // first note, the other two are skipped, the list stays empty and no event is raised.
            foreach (var newNoteEventArgs in m_associateArgs.Notes)
            {
                if (m_ifAssociate)
                    Associate(m_associateArgs.Entity,m_associateArgs.Parent, newNoteEventArgs);
                // Cancellation is checked after each note, so the note being processed finishes
                // before the loop stops.
                if (IfCancel) break;
            }
            // The event is raised only when at least one note got new relation rows in this run.
            if (m_updateList.Count != 0)
            {
                var args = new ItemUpdatedEventArgs<NewNoteEventArgs>(m_updateList,Framework.Default.Types.ItemUpdatedType.Remove);
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Default.EventKeys.ItemUpdated", m_sender, args);
            }
            return m_updateList;
        }
        private void Associate(IEntityItem entity,IEntityItem parent, NewNoteEventArgs args)
        {
            // Only the first call of a run enters here; it clears the flag before asking.
            if (m_ifConfirmLink)
            {
                m_ifConfirmLink = false;
                string strCaption = LanguageService.GetString("Common.Message.15");
                string strTip;
                // Several notes give a text with the count and the entity; a single note gives a
                // text with that note's formatted subject.
                if (m_associateArgs.Notes.Length > 1)
                    strTip = string.Format(LanguageService.GetString("Dialog.Note.3"),m_associateArgs.Notes.Length,
                        Entity.GetCurrentEntityName(entity.EntityType, true, false), entity.Name);
                else 
                    strTip = string.Format(LanguageService.GetString("Dialog.Note.2"),Format.FormatSubject(args.Note.Subject),
                        Entity.GetCurrentEntityName(entity.EntityType, true, false), entity.Name);
                 
                // Any answer other than Yes sets m_ifAssociate to false and returns, so neither
                // this note nor any later one is linked.
                if (
                    PELDEBEXMessageBox.Show(strTip, strCaption,
                                       MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    m_ifAssociate = false;
                    return;
                }
                else m_ifAssociate = true;
            }
            // Each row pairs an entity with the note's Id as an Email item, using the note's
            // direction.
            ItemRelation[] docItemRelations;
            //A contact gets two rows, by the set rule.
            if (parent!=null && parent.EntityType == EntityType.Contact)
            {
                //The related party of an ItemRelation is only an entity with an Id,
                //so the current contact's related parties do not include the contact's account.
                //Add one row for the relation of the entity and the current contact,
                //and one row for the relation of the contact's account and the current contact.
                docItemRelations = new[]
                          {
                              new ItemRelation(parent.EntityType
                                  , parent.Id, ItemType.Email ,args.Note.Id ,args.ItemDirection),
                              new ItemRelation(entity.EntityType
                                               , entity.Id, ItemType.Email ,args.Note.Id ,args.ItemDirection)
                          };
            }
            else
            {
                // Without a contact parent, only the target entity is linked to the note.
                docItemRelations = new []{
                new ItemRelation(entity.EntityType,entity.Id, ItemType.Email
                                  , args.Note.Id
                                  , args.ItemDirection)
                };
            }
            
            // Stays true only if every row already exists. Example: the contact row exists but the
            // entity row does not, so this becomes false and only the entity row is inserted
            // below.
            bool bExist = true;
            try
            {
                 
                //Mails are all new and a mail Id is a global key, so no old relation needs deleting
                foreach (ItemRelation docItemRelation in docItemRelations)
                {
                    if (
                             !ServerProvider.Server.ItemRelationDB.Contains(docItemRelation.LeftType,
                                                             docItemRelation.LeftId,
                                                             docItemRelation.RightType,
                                                             docItemRelation.RightId,
                                                             docItemRelation.Direction))
                    {
                        bExist = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A lookup failure is logged and shown, and the method returns without recording
                // the note; _Run goes on with the next note.
                m_logger.Error("Failed to insert calendar link!",ex);
                string strCaption = LanguageService.GetString("Common.Dialog.9");
                PELDEBEXMessageBox.Show(ex.Message, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
                
            }
            // When every row is already present, the user is warned with the subject and entity,
            // and the note is not added to the update list.
            if (bExist)
            {
                string strTip = string.Format(LanguageService.GetString("Dialog.Note.1"),Format.FormatSubject(args.Note.Subject),
                    Entity.GetCurrentEntityName(entity.EntityType, true, false), entity.Name);
                string strCaption = LanguageService.GetString("Common.Message.14");
                PELDEBEXMessageBox.Show(strTip,
                                   strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                
            }
            else
            {
                if (m_ifAssociate)
                {
                    try
                    {
                        foreach (ItemRelation docItemRelation in docItemRelations)
                        {
                            // Each row is checked again so that rows already stored are not
                            // inserted a second time.
                            if (!ServerProvider.Server.ItemRelationDB.Contains(docItemRelation.LeftType,
                                                                               docItemRelation.LeftId,
                                                                               docItemRelation.RightType,
                                                                               docItemRelation.RightId,
                                                                               docItemRelation.Direction))
                                ServerProvider.Server.ItemRelationDB.Insert(docItemRelation);
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.Error("Failed to insert itemRelation!", ex);
                        string strCaption = LanguageService.GetString("Common.Message.14");
                        PELDEBEXMessageBox.Show(ex.Message, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Rows inserted before the failure stay stored, but the note is neither
                        // marked known nor added to the list.
                        return;
                    }
                    #region Record the associated mails as known
                    // Stores an ItemNew for the logged-in user, built from args.ItemId, the
                    // direction and the read flag. Setting IsKnown on the args keeps later runs
                    // with the same args from writing it again.
                    if (!args.IsKnown)
                    {
                        var itemNew = new ItemNew(Global.Global.LoginUserId, ItemType.Email, args.ItemId, args.ItemDirection, true,args.IsRead);
                        args.IsKnown = true;
                        ServerProvider.Server.ItemNewDB.Update(itemNew);
                    }
                    // Only notes whose rows were inserted reach this list, which becomes the event
                    // payload and the result of _Run.
                    m_updateList.Add(args);
                    #endregion
                }
            }
        }

        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
    
    /// <summary>
    /// The module attribute carries the key under which this action module is registered.
    /// </summary>
    [Module("Note.Action.Modules.NoteAction")]
    public sealed class NoteAction:BaseClass
    {
 
        public NoteAction()
        {
            // Handlers are registered in the constructor, so the associate key is handled as soon
            // as an instance exists.
            RegisterHandlers();
        }

        public override void RegisterHandlers()
        {
            base.RegisterHandlers();
            // Routes the associate action key to OnAssociate.
            AddSupportedAction("Note.Action.SupportedKeys.Associate", OnAssociate);
        }

        private EventArgs OnAssociate(string key, object sender, EventArgs e)
        {
            // The arguments must be AssociateEventArgs; any other type throws at this cast, before
            // the try block in Associate.
            return Associate(sender, (AssociateEventArgs)e);
        }

        /// <summary>
        /// Always returns null; linked notes are reported only through the ItemUpdated event the
        /// worker raises.
        /// </summary>
        private NewNoteEventArgs Associate(object sender, AssociateEventArgs args)
        {
            try
            {
                var worker = new AssociateWorker(sender);
                // Exceptions thrown out of Run are caught below, logged, and shown as an error box
                // with the exception message.
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to associate!", ex);
                string strCaption = LanguageService.GetString("Common.Message.AssociateFailed.Caption");
                PELDEBEXMessageBox.Show(ex.Message, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
