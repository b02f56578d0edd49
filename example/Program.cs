// The client's part: starts the Note.Action module and raises its action (usage: README.md).
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net.Config;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // BasicConfigurator sends log4net output to the console with the default layout, so
            // anything logged during the run appears among the printed rows.
            BasicConfigurator.Configure();
            // The ItemNew rows printed at the end carry this id as their UserId.
            Global.Global.LoginUserId = 1;
            Global.Global.FrmMain = new Form();
            // Single throws unless exactly one type in the Note.Action assembly carries a
            // ModuleAttribute with this name, and Assembly.Load needs that assembly where the
            // program can find it.
            Type moduleType = Assembly.Load("Note.Action").GetTypes().Single(t =>
                t.GetCustomAttributes<ModuleAttribute>().Any(a => a.Name == "Note.Action.Modules.NoteAction"));
            var module = (BaseClass)Activator.CreateInstance(moduleType);
            // The module reports the notes it handled by raising ItemUpdated on the default
            // module; this handler prints the update type and each note's id and subject, and
            // registering it again under the same key replaces it.
            ModuleInfoCollection.DefaultModule.AddSupportedAction("Default.EventKeys.ItemUpdated", (key, sender, e) =>
            {
                var updated = (ItemUpdatedEventArgs<NewNoteEventArgs>)e;
                foreach (NewNoteEventArgs note in updated.Items)
                    Console.WriteLine("{0} note {1} {2}", updated.Type, note.Note.Id, note.Note.Subject);
                return null;
            });

            // Arguments are the entity "Type:Id:Name", then optionally "--parent" and a parent
            // entity, then notes as "Id:Subject"; for example, "Account:10:Acme --parent
            // Contact:20:Ann 1:Hello" skips 3 and leaves one note, 1 "Hello".
            bool hasParent = args.Length > 1 && args[1] == "--parent";
            // The split limit of 2 keeps later colons in the subject ("5:Re: x" gives Id 5,
            // Subject "Re: x"); an argument without a colon makes p[1] throw, and ItemId is set to
            // the note id.
            NewNoteEventArgs[] notes = args.Skip(hasParent ? 3 : 1).Select(a => a.Split(new[] { ':' }, 2))
                .Select(p => new NewNoteEventArgs { Note = new ServerCluster.Note.Note { Id = int.Parse(p[0]), Subject = p[1] },
                    ItemId = int.Parse(p[0]) }).ToArray();
            module.RaiseSupportedEvent("Note.Action.SupportedKeys.Associate", Global.Global.FrmMain, new AssociateEventArgs
                { Entity = ParseEntity(args[0]), Parent = hasParent ? ParseEntity(args[2]) : null, Notes = notes });

            // Both tables are printed after the action returns, showing what it stored.
            foreach (ItemRelation r in ServerProvider.Server.ItemRelationDB.Rows)
                Console.WriteLine("ItemRelation {0} {1} {2} {3} {4}", r.LeftType, r.LeftId, r.RightType, r.RightId, r.Direction);
            foreach (ItemNew n in ServerProvider.Server.ItemNewDB.Rows)
                Console.WriteLine("ItemNew {0} {1} {2} {3} {4} {5}", n.UserId, n.ItemType, n.ItemId, n.Direction, n.IsKnown, n.IsRead);
        }

        /// <summary>
        /// "Contact:20:Ann" gives Contact, 20, "Ann"; the limit of 3 keeps colons in the name, and
        /// Enum.Parse throws on a type name that does not match exactly.
        /// </summary>
        private static IEntityItem ParseEntity(string text)
        {
            string[] parts = text.Split(new[] { ':' }, 3);
            return new EntityItem { EntityType = (EntityType)Enum.Parse(typeof(EntityType), parts[0]), Id = int.Parse(parts[1]), Name = parts[2] };
        }
    }
}
