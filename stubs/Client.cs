// Stand-in for the PELDEBEX client's framework, libraries, language service and server access, which are not in
// this repository: only the members that Note.Action calls, written from those calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster;
using PELDEBEX.ServerCluster.Call;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework
{
    public class BaseClass
    {
        private readonly Dictionary<string, Func<string, object, EventArgs, EventArgs>> m_actions =
            new Dictionary<string, Func<string, object, EventArgs, EventArgs>>();

        public virtual void RegisterHandlers()
        {
        }

        public void AddSupportedAction(string key, Func<string, object, EventArgs, EventArgs> handler)
        {
            m_actions[key] = handler;
        }

        public EventArgs RaiseSupportedEvent(string key, object sender, EventArgs e)
        {
            return m_actions.TryGetValue(key, out var handler) ? handler(key, sender, e) : null;
        }
    }

    public static class ModuleInfoCollection
    {
        public static BaseClass DefaultModule { get; } = new BaseClass();
    }

    // No progress window: nothing cancels.
    public abstract class AsyncWorker<TParam, TResult>
    {
        protected bool IfCancel { get; }

        protected abstract TResult _Run(TParam param);

        public TResult Run(TParam param, bool showProgress, bool canCancel, IWin32Window owner)
        {
            return _Run(param);
        }
    }
}

namespace PELDEBEX.Client.Framework.Attributes
{
    public sealed class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace PELDEBEX.Client.Framework.Business
{
    public interface IEntityItem
    {
        EntityType EntityType { get; }
        int Id { get; }
        string Name { get; }
    }

    public class EntityItem : IEntityItem
    {
        public EntityType EntityType { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

namespace PELDEBEX.Client.Framework.Note.Action.EventArgs
{
    public class AssociateEventArgs : System.EventArgs
    {
        public IEntityItem Entity { get; set; }
        public IEntityItem Parent { get; set; }
        public NewNoteEventArgs[] Notes { get; set; }
    }

    public class NewNoteEventArgs : System.EventArgs
    {
        public ServerCluster.Note.Note Note { get; set; }
        public int ItemId { get; set; }
        public ItemDirection ItemDirection { get; set; }
        public bool IsKnown { get; set; }
        public bool IsRead { get; set; }
    }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    public class ItemUpdatedEventArgs<T> : System.EventArgs
    {
        public ItemUpdatedEventArgs(IList<T> items, ItemUpdatedType type)
        {
            Items = items;
            Type = type;
        }

        public IList<T> Items { get; }
        public ItemUpdatedType Type { get; }
    }
}

namespace PELDEBEX.Client.Framework.Default.Types
{
    public enum ItemUpdatedType
    {
        Remove
    }
}

namespace PELDEBEX.Client.Language
{
    // Reads the key=value lines of every *.lang file beside the program.
    public static class LanguageService
    {
        private static readonly Dictionary<string, string> m_strings = Directory
            .GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.lang").SelectMany(File.ReadAllLines)
            .Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);

        public static string GetString(string key)
        {
            return m_strings[key];
        }
    }
}

namespace PELDEBEX.Client.Global
{
    public static class Global
    {
        public static int LoginUserId { get; set; }
        public static Form FrmMain { get; set; }
    }
}

namespace PELDEBEX.Client.Access.Proxy
{
    public static class ServerProvider
    {
        public static Server Server { get; set; } = new Server();
    }
}

namespace PELDEBEX.Library.FormLibrary
{
    public static class PELDEBEXMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}

namespace PELDEBEX.Library.ClientLibrary
{
    public static class Entity
    {
        public static string GetCurrentEntityName(EntityType entityType, bool lowerCase, bool plural)
        {
            string name = plural ? entityType + "s" : entityType.ToString();
            return lowerCase ? name.ToLowerInvariant() : name;
        }
    }
}

namespace PELDEBEX.Library.CommonLibrary
{
    public static class Format
    {
        public static string FormatSubject(string subject)
        {
            return string.IsNullOrWhiteSpace(subject) ? LanguageService.GetString("Common.Subject.Empty") : "\"" + subject + "\"";
        }
    }
}
