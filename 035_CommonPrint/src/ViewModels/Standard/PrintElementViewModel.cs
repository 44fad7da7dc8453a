using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Print.ViewModels.Structure;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Standard
{
    /// <summary>
    /// Base of every print element: what it is (Name, GroupId), the data it shows (Sessions, Client,
    /// User), the view it makes on Load (Content, and SettingsView when editing) and the layout hints
    /// of the template editor. Only members marked JsonProperty are kept in a template.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintElementViewModel : PropertyChangeHelper, ICloneable, IDisposable
    {
        /// <summary>Half the width of a page's work area</summary>
        protected const double DefaultHalfPageWidth = 372.5;

        private string m_name;
        private string m_statusText;
        private FrameworkElement m_content;
        private Control m_settingsView;
        private IList<ISession> m_sessions;
        private IClient m_client;
        private IUser m_user;
        private bool m_isPrinting;
        private bool m_hasUnsavedData;
        private double? m_fontSize;
        private HorizontalAlignment m_horizontalAlignment = HorizontalAlignment.Left;

        public static ISettingsManager SettingsManager => SuiteProps.SettingsManager;

        public static PrintSettings PrintSettings => SuiteProps.GetSetting<PrintSettings>();

        public string Name
        {
            get => m_name;
            set => SetProperty(value, ref m_name);
        }

        public string GroupId { get; set; }

        /// <summary>The ears the element shows; None for an element of no ear</summary>
        public virtual Earside GroupSide => Earside.None;

        public string StatusText
        {
            get => m_statusText;
            set => SetProperty(value, ref m_statusText);
        }

        /// <summary>The element's view on the page</summary>
        public FrameworkElement Content
        {
            get => m_content;
            set => SetProperty(value, ref m_content);
        }

        /// <summary>The element's panel in the template editor</summary>
        public Control SettingsView
        {
            get => m_settingsView;
            set => SetProperty(value, ref m_settingsView);
        }

        /// <summary>The editor's frame around Content</summary>
        public FrameworkElement View { get; set; }

        /// <summary>The template the element is placed in</summary>
        public PrintTemplateVM ParentTemplate { get; set; }

        [CloneIgnore]
        public virtual IList<ISession> Sessions
        {
            get => m_sessions;
            set => SetProperty(value, ref m_sessions);
        }

        public virtual IClient Client
        {
            get => m_client;
            set => SetProperty(value, ref m_client);
        }

        public virtual IUser User
        {
            get => m_user;
            set => SetProperty(value, ref m_user);
        }

        public virtual bool IsPrinting
        {
            get => m_isPrinting;
            set => SetProperty(value, ref m_isPrinting);
        }

        public bool HasUnsavedData
        {
            get => m_hasUnsavedData;
            set => SetProperty(value, ref m_hasUnsavedData);
        }

        [JsonProperty]
        public double MinWidth { get; set; }

        [JsonProperty]
        public double MinHeight { get; set; }

        public virtual double? DefaultWidth => null;

        public virtual double? DefaultHeight => null;

        public bool HasFontSize { get; protected set; }

        public bool HasTextTools { get; protected set; }

        public bool HasHorizontalAlignment { get; protected set; }

        [JsonProperty]
        public virtual double? FontSize
        {
            get => m_fontSize;
            set => SetProperty(value, ref m_fontSize);
        }

        [JsonProperty]
        public HorizontalAlignment HorizontalAlignment
        {
            get => m_horizontalAlignment;
            set => SetProperty(value, ref m_horizontalAlignment);
        }

        /// <summary>
        /// Makes the element's views; a derived element sets Content (and SettingsView when not
        /// printing) after this. False when the element has nothing to show.
        /// </summary>
        public virtual bool Load(bool printing)
        {
            return true;
        }

        /// <summary>The group ids of the template the element is placed in; null outside one</summary>
        protected IList<string> GroupIds()
        {
            return ParentTemplate?.GetGroupIds();
        }

        /// <summary>Called when the editor places the element in a cell of a page</summary>
        public virtual void OnDropped(PrintCellVM cellVm)
        {
        }

        public virtual object Clone()
        {
            var clone = (PrintElementViewModel)Activator.CreateInstance(GetType());
            CloneTo(clone);
            return clone;
        }

        /// <summary>Copies the members every element has; the views and data are shared</summary>
        protected virtual void CloneTo(PrintElementViewModel clone)
        {
            clone.Content = Content;
            clone.HasUnsavedData = HasUnsavedData;
            clone.Sessions = Sessions;
            clone.Client = Client;
            clone.User = User;
            clone.MinWidth = MinWidth;
            clone.MinHeight = MinHeight;
            clone.SettingsView = SettingsView;
            clone.View = View;
            clone.GroupId = GroupId;
            clone.Name = Name;
            clone.FontSize = FontSize;
            clone.HorizontalAlignment = HorizontalAlignment;
        }

        public virtual void Dispose()
        {
        }
    }
}
