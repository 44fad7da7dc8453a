/*
 * Checks that GenericSetupTabViewModel lists only the properties whose AccessLevel the current
 * level reaches and leaves out DoNotShow ones. It must rebuild the list when the access manager
 * raises PropertyChanged for CurrentAccessLevel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Common.Config.Attributes;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.SettingsUi;
using Moq;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Common.SettingsUi.Tests
{
    public class GenericSetupTabTests : IDisposable
    {
        public class TabSettings : Common.Config.Settings
        {
            [AccessLevel(AccessLevel.User)]
            public bool Daily { get; set; }

            [AccessLevel(AccessLevel.Developer)]
            public bool Expert { get; set; }

            [DoNotShow]
            public bool Internal { get; set; }
        }

        /// <summary>
        /// The access manager sits in a shared service provider, so each test removes it
        /// afterwards.
        /// </summary>
        public void Dispose() => SeldavexServiceProvider.UnRegister<IAccessManager>();

        [Fact]
        public void TabShowsTheSettingsTheCurrentAccessLevelReaches()
        {
            AccessLevel level = AccessLevel.User;
            var accessManager = new Mock<IAccessManager>();
            // The getter reads the local variable on each call, so setting level later changes
            // what the tab sees.
            accessManager.SetupGet(m => m.CurrentAccessLevel).Returns(() => level);
            SeldavexServiceProvider.Register<IAccessManager>(accessManager.Object);

            var tab = new GenericSetupTabViewModel(settings: new TabSettings());
            Assert.Equal(new[] { "Daily" }, tab.ShownItems.Select(i => i.Name));

            level = AccessLevel.Developer;
            // Changing level alone is not asserted on; the second list is checked only after this
            // event is raised.
            accessManager.Raise(m => m.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IAccessManager.CurrentAccessLevel)));
            Assert.Equal(new[] { "Daily", "Expert" }, tab.ShownItems.Select(i => i.Name));
        }
    }
}
