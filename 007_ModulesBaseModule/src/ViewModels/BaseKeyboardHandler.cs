/*
 * Maps key events to commands through a key map and runs them through a delegate given at
 * construction. Key-down handlers look in DownMap and key-up handlers in UpMap. A mapped key
 * yields true or false, and an unmapped key, or a missing map, yields null.
 */
using System;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Services;

namespace Modules.BaseModule.ViewModels
{
    public class BaseKeyboardHandler : IKeyboardHandler
    {
        private readonly KeyMap m_keyMap;
        /// <summary>
        /// Receives the command and the repeat flag and returns whether it handled the command; up
        /// events always pass false for repeat.
        /// </summary>
        private readonly Func<Commands, bool, bool> m_commandExecuter;

        public BaseKeyboardHandler(KeyMap keyMap, Func<Commands, bool, bool> commandExecuter)
        {
            m_keyMap = keyMap;
            m_commandExecuter = commandExecuter;
        }

        public bool? HandlePreviewKeyDown(KeyEvent keyEvent, bool repeat)
        {
            if (m_keyMap?.DownMap != null && m_keyMap.DownMap.TryGetValue(keyEvent, out Commands command))
            {
                // A no-op command counts as handled without calling the delegate; otherwise this
                // is true only when the delegate returns true, and false when there is no
                // delegate.
                return command.IsNoop() || m_commandExecuter?.Invoke(command, repeat) == true;
            }
            else
            {
                return null;
            }
        }

        public bool? HandleKeyDown(KeyEvent keyEvent, bool repeat)
        {
            if (m_keyMap?.DownMap != null && m_keyMap.DownMap.TryGetValue(keyEvent, out Commands command))
            {
                return command.IsNoop() || m_commandExecuter?.Invoke(command, repeat) == true;
            }
            else
            {
                return null;
            }
        }

        public bool? HandlePreviewKeyUp(KeyEvent keyEvent)
        {
            if (m_keyMap?.UpMap != null && m_keyMap.UpMap.TryGetValue(keyEvent, out Commands command))
            {
                return command.IsNoop() || m_commandExecuter?.Invoke(command, false) == true;
            }
            else
            {
                return null;
            }
        }

        public bool? HandleKeyUp(KeyEvent keyEvent)
        {
            Commands command = default(Commands);
            // Unlike the other handlers, any mapped key returns true here, whatever the delegate
            // returns.
            if (m_keyMap?.UpMap?.TryGetValue(keyEvent, out command) == true)
            {
                if (!command.IsNoop())
                {
                    m_commandExecuter?.Invoke(command, false);
                }

                return true;
            }

            return null;
        }

        /// <summary>
        /// Resolved anew on every access, not cached.
        /// </summary>
        public IKeyboardModifierSource KeyboardModifierSource => SeldavexServiceProvider.Resolve<IKeyboardModifierSource>();
    }
}
