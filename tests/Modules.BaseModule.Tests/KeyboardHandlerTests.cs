/*
 * Maps keys to commands and gives the handler a callback that records each command and fails only
 * for StopSignal. A run command answers with the callback's result, Noop answers true without
 * running anything, and an unmapped key answers null.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.ViewModels;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class KeyboardHandlerTests
    {
        [Fact]
        public void MappedKeysRunTheirCommand_NoopIsSwallowed_UnmappedKeysAreLeftToOthers()
        {
            var map = new KeyMap();
            map.DownMap[new KeyEvent(Key.F5)] = Commands.PresentSignal;
            map.DownMap[new KeyEvent(Key.F6)] = Commands.Noop;
            map.UpMap[new KeyEvent(Key.F5, ModifierKeys.Shift)] = Commands.StopSignal;
            var run = new List<(Commands, bool)>();
            var handler = new BaseKeyboardHandler(map, (command, repeat) => { run.Add((command, repeat)); return command != Commands.StopSignal; });

            Assert.True(handler.HandleKeyDown(new KeyEvent(Key.F5), true));
            Assert.True(handler.HandlePreviewKeyDown(new KeyEvent(Key.F6), false));
            Assert.Null(handler.HandleKeyDown(new KeyEvent(Key.F7), false));
            // Up mappings match modifiers too, so a plain F5 release finds nothing.
            Assert.Null(handler.HandlePreviewKeyUp(new KeyEvent(Key.F5)));
            Assert.False(handler.HandlePreviewKeyUp(new KeyEvent(Key.F5, ModifierKeys.Shift)));
            // Only two commands ran, and the key-up one got false for repeat.
            Assert.Equal(new[] { (Commands.PresentSignal, true), (Commands.StopSignal, false) }, run);
        }
    }
}
