using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common.Config.Suite;
using Common.SuiteTools;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Enums;

namespace Modules.BaseModule.ViewModels
{
	/// <summary>
	/// Responsible for handling key presses at the module level.
	/// There is key variable handling that is done at the test level.
	/// This class will handle the common keys
	/// </summary>
	public class BaseModuleKeyboardHandler : IKeyboardHandler
	{

		public BaseModuleKeyboardHandler(BaseModuleViewModel baseModuleViewModel, Func<Commands, bool> commandExecuter)
		{
			this.m_baseModuleViewModel = baseModuleViewModel;

			// Key maps are keyed by module id. The entry under 0 is merged first and the module's
			// own entry second, so the module's keys are applied after the shared ones.
			var km = SuiteProps.Resolve<KeyMapSettings>()?.ModuleKeyMaps;
			if (m_keyMap == null)
				m_keyMap = new KeyMap();

			if (km != null)
			{
				if (km.TryGetValue(0, out KeyMap tst))
					m_keyMap.MergeFrom(tst);

				if (km.TryGetValue(baseModuleViewModel.ModuleId, out tst))
					m_keyMap.MergeFrom(tst);
			}

			this.m_commandExecuter = commandExecuter;
			this.m_keyboardOverrider = m_baseModuleViewModel.ModuleController.KeyboardOverrider;
		}

		/// <summary>
		/// Returns the overrider's answer for the command, or null to carry on with normal
		/// handling. Called even when the command is None.
		/// </summary>
		private bool? CommandOverriden(Commands command)
		{
			if (m_keyboardOverrider.OverrideCommand != null)
			{
				bool? b = m_keyboardOverrider.OverrideCommand(command);
				if (b.HasValue)
					return b.Value;
			}

			return null;
		}

		private bool? GetCommand(KeyEvent keyEvent, Dictionary<KeyEvent, Commands> keyMap, out Commands command)
		{
			// Stays None when the map is null or the key is unmapped.
			command = Commands.None;
			keyMap?.TryGetValue(keyEvent, out command);
			return CommandOverriden(command);
		}

		/// <summary>
		/// Runs only in preview mode. The order is: overrider's whole-key hook, command override,
		/// the selected test (skipped while setup is shown), then the key map. A null result leaves
		/// the key unhandled.
		/// </summary>
		public virtual bool? HandlePreviewKeyDown(KeyEvent keyEvent, bool repeat)
		{
			if (m_keyboardOverrider.Disable)
				return null;

			if (!m_keyboardOverrider.PreviewMode)
				return null;

			if (m_keyboardOverrider.OverridePreviewKeyDown != null)
			{
				bool? b = m_keyboardOverrider.OverridePreviewKeyDown(keyEvent, repeat);
				if (b.HasValue)
					return b;
			}

			var command = GetCommand(keyEvent, m_keyMap?.DownMap, out Commands cmd);
			if (command.HasValue)
				return command;

			if (!m_baseModuleViewModel.IsShowingSetup)
			{
				if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandlePreviewKeyDown(keyEvent, repeat) == true)
					return true;
			}

			// Noop keys are swallowed here without running anything.
			if (cmd == Commands.Noop)
				return true;

			//if we recognize the key and it didn't just belong to a test, handle it!
			if (cmd != Commands.None && !repeat)
			{
				m_commandExecuter?.Invoke(cmd);
				return true;
			}

			return null;
		}
		/// <summary>
		/// Unlike key down, the test gets the key before the up map is consulted, and any mapped
		/// command runs on release, repeat or not.
		/// </summary>
		public virtual bool? HandlePreviewKeyUp(KeyEvent keyEvent)
		{
			if (m_keyboardOverrider.Disable)
				return null;

			if (!m_keyboardOverrider.PreviewMode)
				return null;

			if (m_keyboardOverrider.OverridePreviewKeyUp != null)
			{
				bool? b = m_keyboardOverrider.OverridePreviewKeyUp(keyEvent);
				if (b.HasValue)
					return b;
			}

			// The test is asked before the key map, so a test that handles the key stops the
			// mapped command.
			if (!m_baseModuleViewModel.IsShowingSetup)
			{
				if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandlePreviewKeyUp(keyEvent) == true)
					return true;
			}

			var command = GetCommand(keyEvent, m_keyMap?.UpMap, out Commands cmd);
			if (command.HasValue)
				return command;

			//if a command associated with this key, handle it! (execute on key up, not down)
			if (cmd != Commands.None)
			{
				// Noop commands are still reported as handled, so they do not bubble.
				if (cmd.IsNoop() == false)
					m_commandExecuter?.Invoke(cmd);

				return true;
			}

			return null;
		}

		/// <summary>
		/// Mirror of HandlePreviewKeyDown for when preview mode is off.
		/// </summary>
		public virtual bool? HandleKeyDown(KeyEvent keyEvent, bool repeat)
		{
			if (m_keyboardOverrider.Disable)
				return null;

			if (m_keyboardOverrider.PreviewMode)
				return null;

			if (m_keyboardOverrider.OverrideKeyDown != null)
			{
				bool? b = m_keyboardOverrider.OverrideKeyDown(keyEvent, repeat);
				if (b.HasValue)
					return b.Value;
			}

			var command = GetCommand(keyEvent, m_keyMap?.DownMap, out Commands cmd);
			if (command.HasValue)
				return command;

			if (!m_baseModuleViewModel.IsShowingSetup)
			{
				if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandleKeyDown(keyEvent, repeat) == true)
					return true;
			}

			if (cmd == Commands.Noop)
				return true;

			//if we recognize the key and it didn't just belong to a test, handle it!
			if (cmd != Commands.None && !repeat)
			{
				m_commandExecuter?.Invoke(cmd);
				return true;
			}
			else
			{
				//ok, it seems this key has no use.  Let's see if anything else can use it though?
				//if not, then everybody knows its meaningless.  Return true to showing we processed it so don't bubble up
				if (!m_keysAlwaysToHandle.Contains(keyEvent.Key))
					return null;

				return true;
			}
		}
		public virtual bool? HandleKeyUp(KeyEvent keyEvent)
		{
			if (m_keyboardOverrider.Disable)
				return null;

			if (m_keyboardOverrider.PreviewMode)
				return null;

			if (m_keyboardOverrider.OverrideKeyUp != null)
			{
				bool? b = m_keyboardOverrider.OverrideKeyUp(keyEvent);
				if (b.HasValue)
					return b.Value;
			}

			if (!m_baseModuleViewModel.IsShowingSetup)
			{
				if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandleKeyUp(keyEvent) == true)
					return true;
			}

			var command = GetCommand(keyEvent, m_keyMap?.UpMap, out Commands cmd);
			if (command.HasValue)
				return command;

			//if a command associated with this key, handle it! (execute on key up, not down)
			if (cmd != Commands.None)
			{
				if (cmd.IsNoop() == false)
					m_commandExecuter?.Invoke(cmd);
				return true;
			}

			return null;
		}

		/// <summary>
		/// Resolved again on every read, not cached.
		/// </summary>
		public IKeyboardModifierSource KeyboardModifierSource => SuiteProps.Resolve<IKeyboardModifierSource>();

		#region private member variables
		private readonly BaseModuleViewModel m_baseModuleViewModel;
		private readonly IKeyboardOverrider m_keyboardOverrider;
		private readonly KeyMap m_keyMap;
		private readonly Func<Commands, bool> m_commandExecuter;

		private readonly List<Key> m_keysAlwaysToHandle = new List<Key>
		{
			Key.Right,
			Key.Left,
			Key.Up,
			Key.Down,
			Key.Space
		};

		#endregion private member variables
	}
}
