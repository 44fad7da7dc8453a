/*
 * Makes a WPF rich text box treat each "<!…!>" marker in its text as one unbreakable field.
 * Selection, caret, arrow, Delete and Backspace handling all use TextBefore and TextAfter to read
 * the characters around a position, and DeterminIndexEnd to turn that text into an offset to the
 * near edge of a marker. A Shift flag, set and cleared in the preview key handlers, decides
 * whether SetCaretPosition moves the caret or extends the selection. The bound FlowDocument is
 * shown through DocClone, each text change fires TextChangedCommand, and string-named toolbar
 * commands are routed to the built-in WPF EditingCommands.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Common.Print.Data;
using Common.Print.Documents;
using Seldavex.MvvmTools.Commands;

namespace Common.Print.Views.Standard
{
	public class RichTextboxWithDataFields : RichTextBox
	{
		/// <summary>
		/// Exposed through InsertTextCommand; it runs InsertText, which puts its string at the
		/// caret.
		/// </summary>
		private readonly GenericManualCommand<string> m_insertTextCommand;
		/// <summary>
		/// True between a Shift key-down and key-up seen by this control; while it is true,
		/// SetCaretPosition extends the selection instead of moving the caret.
		/// </summary>
		private bool m_isShiftDown;

		#region Properties

		/// <summary>
		/// Takes a command name string that EditingCommandsExecution maps to a WPF EditingCommand
		/// run on this control.
		/// </summary>
		public Command EditingCommandButtonClick { get; private set; }

		#region BindableDocument
		public FlowDocument BindableDocument
		{
			get => (FlowDocument)GetValue(BindableDocumentProperty);
			set => SetValue(BindableDocumentProperty, value);
		}

		/// <summary>
		/// Any new value makes PropertyChangedCallback replace Document. Edits in the box go to
		/// that Document and are not written back into this property.
		/// </summary>
		public static readonly DependencyProperty BindableDocumentProperty =
			DependencyProperty.Register("BindableDocument", typeof(FlowDocument),
				typeof(RichTextboxWithDataFields), new PropertyMetadata(null, PropertyChangedCallback));
		#endregion
		#region TextChangedCommand

		public GenericManualCommand<string> InsertTextCommand => m_insertTextCommand;

		/// <summary>
		/// Executed with a null parameter on every TextChanged of the box, without a CanExecute
		/// check.
		/// </summary>
		public ICommand TextChangedCommand
		{
			get => (ICommand)GetValue(TextChangedCommandProperty);
			set => SetValue(TextChangedCommandProperty, value);
		}

		public static readonly DependencyProperty TextChangedCommandProperty =
			DependencyProperty.Register("TextChangedCommand", typeof(ICommand),
				typeof(RichTextboxWithDataFields), new PropertyMetadata(null));
		#endregion

		#endregion

		#region Constructors

		public RichTextboxWithDataFields()
		{
			// SelectionChanged keeps the caret and selection from stopping inside a marker, and
			// TextChanged forwards edits to TextChangedCommand.
			SelectionChanged += OnSelectionChanged;
			TextChanged += OnTextChanged;
			m_insertTextCommand = new GenericManualCommand<string>(InsertText);
			EditingCommandButtonClick = new Command(EditingCommandsExecution);
		}
		#endregion

		/// <summary>
		/// Inserts into the run at the caret, so the text takes that run's formatting.
		/// </summary>
		private void InsertText(string text)
		{
			CaretPosition.InsertTextInRun(text);
		}

		#region Event Handlers

		private void OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
		{
			TextChangedCommand?.Execute(null);
		}

		/// <summary>
		/// Document is set to whatever DocClone returns for the newly bound document, not to the
		/// bound instance itself. The new value is cast to FlowDocument with no null check before
		/// DocClone is called.
		/// </summary>
		private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			if (!(dependencyObject is RichTextboxWithDataFields richTextboxWithDataFields))
			{
				return;
			}
			richTextboxWithDataFields.Document = ((FlowDocument)dependencyPropertyChangedEventArgs.NewValue).DocClone();
		}

		/// <summary>
		/// Snaps the selection or caret so neither ends part-way through a "&lt;!…!&gt;" marker.
		/// Moves made here raise SelectionChanged again, and the handler then re-checks the new
		/// position.
		/// </summary>
		private void OnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
		{
			if (Selection.Text != "")
			{
				// End equal to the caret means the selection is growing to the right. The other
				// branch handles growth to the left, where the caret is at Start.
				if (Selection.End.CompareTo(CaretPosition) == 0)
				{

					// The selection ends between "<" and "!", so the end is pulled back one
					// character to leave the opening marker out.
					if (Selection.Text.EndsWith("<") && TextAfter(1).StartsWith("!"))
					{
						Selection.Select(Selection.Start, CaretPosition.GetPositionAtOffset(-1));
					}
					else if (Selection.Text.EndsWith("!") && TextAfter(1).StartsWith(">"))
					{
						// The selection ends between "!" and ">", so the end is pushed forward one
						// character to take in the whole closing marker.
						Selection.Select(Selection.Start, CaretPosition.GetPositionAtOffset(1));
					}
					//Select to next end tag
					else
					{
						// Counts openers and closers. For "a<!X!>b<!Y", split on '<' gives
						// "a","!X!>b","!Y" (2 openers), and split on '>' gives "a<!X!","b<!Y" (1
						// closer).
						var numberStarts = Selection.Text.Split('<').Count(n => n.StartsWith("!"));
						var numberEnds = Selection.Text.Split('>').Count(n => n.EndsWith("!"));
						// With unequal counts, a field is cut off at the end, so the end moves to
						// just past the next "!>".
						if (numberStarts != numberEnds)
						{
							Selection.Select(Selection.Start,
								CaretPosition.GetPositionAtOffset(DeterminIndexEnd(LogicalDirection.Forward)));
						}
					}
				}
				else
				{
					
					// Mirror of the right-growing case: the start sits between "<" and "!", so it
					// moves one character forward past the "!".
					if (Selection.Text.StartsWith("!") && TextBefore(1).EndsWith("<"))
					{
						Selection.Select(Selection.End, CaretPosition.GetPositionAtOffset(1));
					}
					else if (Selection.Text.StartsWith(">") && TextBefore(1).EndsWith("!"))
					{
						// The start sits between "!" and ">", so it moves one character back to
						// take in the "!".
						Selection.Select(Selection.End, CaretPosition.GetPositionAtOffset(-1));
					}
					//When negative number => mouse runs left, when positive number => runs right
					else
					{
						// Same opener and closer count as above. A mismatch moves the start back
						// to the previous "<!".
						var numberStarts = Selection.Text.Split('<').Count(n => n.StartsWith("!"));
						var numberEnds = Selection.Text.Split('>').Count(n => n.EndsWith("!"));
						if (numberStarts != numberEnds)
						{
							Selection.Select(Selection.End,
								CaretPosition.GetPositionAtOffset(DeterminIndexEnd(LogicalDirection.Backward)));
						}
					}
				}
			}
			else
			{
				// For an empty selection, reads back to the nearest "<!" (or at least 25
				// characters) to find whether the caret is inside a marker.
				var text = TextBefore(25, "<!");
				// A caret between "<" and "!" is put before the "<".
				if (text.EndsWith("<") && TextAfter(1).StartsWith("!"))
				{
					SetCaretPosition(CaretPosition.GetPositionAtOffset(-1), LogicalDirection.Backward);
				}

				// means no "!>" after the last "<!" before me, so the caret is inside a tag
				if (text.LastIndexOf("<!") > text.LastIndexOf("!>"))
				{
					// left is negative or zero and right is positive. For "<!NAME!>" with the
					// caret after "NA", left is -4 and right is 4; the tie goes left. After "NAM",
					// left is -5 and right is 3, so the caret goes right.
					var left = DeterminIndexEnd(LogicalDirection.Backward);
					var right = DeterminIndexEnd(LogicalDirection.Forward);
					if (Math.Abs(left) > right)
					{
						SetCaretPosition(CaretPosition.GetPositionAtOffset(right), LogicalDirection.Forward);
					}
					else
					{
						SetCaretPosition(CaretPosition.GetPositionAtOffset(left), LogicalDirection.Backward);
					}
				}
			}
		}

		/// <summary>
		/// Makes the keyboard treat a marker as one character: arrows jump over it, and Delete or
		/// Backspace remove it whole. Case order matters, since a selection delete is tested before
		/// a marker delete. Unhandled keys fall through to the base handler.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LeftShift:
				case Key.RightShift:
					// Shift only sets the flag and then breaks, so the key still reaches the base
					// handler.
					m_isShiftDown = true;
					break;
				// With "<!" right after the caret, Right jumps to just after the matching "!>".
				// When Shift is held, the selection is extended instead.
				case Key.Right when CaretPosition.GetTextRunLength(LogicalDirection.Forward) > 0 && TextAfter(2).StartsWith("<!"):
					SetCaretPosition(CaretPosition.GetPositionAtOffset(DeterminIndexEnd(LogicalDirection.Forward)), LogicalDirection.Forward);
					e.Handled = true;
					return;
				// With "!>" right before the caret, Left jumps to just before the matching "<!".
				case Key.Left when CaretPosition.GetTextRunLength(LogicalDirection.Backward) > 0 && TextBefore(2).EndsWith("!>"):
					SetCaretPosition(CaretPosition.GetPositionAtOffset(DeterminIndexEnd(LogicalDirection.Backward)), LogicalDirection.Backward);
					e.Handled = true;
					return;
				// Clears any non-empty selection directly, which SelectionChanged has already
				// widened to whole markers.
				case Key.Delete when !string.IsNullOrEmpty(Selection.Text):
					Selection.Text = "";
					e.Handled = true;
					return;
				case Key.Delete when CaretPosition.GetTextRunLength(LogicalDirection.Forward) > 0 && TextAfter(2).StartsWith("<!"):
				{
					// for a instance
					//<!TEXT!>tHellohello
					//we should delete everything
					var end = CaretPosition.GetPositionAtOffset(DeterminIndexEnd(LogicalDirection.Forward));
					// Removes everything from the caret to just past the closing "!>" in one edit.
					var tr = new TextRange(CaretPosition, end)
					{
						Text = ""
					};
					e.Handled = true;
					return;
				}
				case Key.Back when !string.IsNullOrEmpty(Selection.Text):
					Selection.Text = "";
					e.Handled = true;
					return;
				// Removes everything from the opening "<!" back to the caret in one edit.
				case Key.Back when CaretPosition.GetTextRunLength(LogicalDirection.Backward) > 0 && TextBefore(2).EndsWith("!>"):
				{
					// for a instance
					//tHellohello!>TEXT<!
					//we should delete everything
					var start = CaretPosition.GetPositionAtOffset(DeterminIndexEnd(LogicalDirection.Backward));
					var tr = new TextRange(start, CaretPosition)
					{
						Text = ""
					};
					e.Handled = true;
					return;
				}
				// Swallows Shift+D1 when a ">" follows the caret or a "<" precedes it, so no "!"
				// can be typed to form or split a marker edge.
				case Key.D1 when m_isShiftDown && (TextAfter(1).StartsWith(">") || TextBefore(1).EndsWith("<")):
					e.Handled = true;
					return;
			}
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// A null target, such as a pointer past the end of the document, is ignored. Forward moves
		/// change only the selection end, and backward moves change only the start.
		/// </summary>
		private void SetCaretPosition(TextPointer newPosition, LogicalDirection logicalDirection)
		{
			if (newPosition == null) return;

			if (m_isShiftDown)
			{
				if (logicalDirection == LogicalDirection.Forward)
				{
					Selection.Select(Selection.Start, newPosition);
				}
				else
				{
					Selection.Select(newPosition, Selection.End);
				}
			}
			else
			{
				CaretPosition = newPosition;
			}
		}

		/// <summary>
		/// Clears the Shift flag on release. No other key is acted on here.
		/// </summary>
		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LeftShift:
				case Key.RightShift:
					m_isShiftDown = false;
					break;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a character offset from start (the caret by default) to the near edge of a
		/// marker. Forward: text after "ME!&gt;cd" gives IndexOf("!&gt;") 2 + 2 = 4, just after
		/// "&gt;". Backward: "ab&lt;!NAME" gives 2 - 8 = -6, just before "&lt;". If no marker is
		/// found, the forward result is 1 and the backward result is -1 minus the text length.
		/// </summary>
		private int DeterminIndexEnd(LogicalDirection logicalDirection, TextPointer start = null)
		{
			if (logicalDirection == LogicalDirection.Forward)
			{
				return TextAfter(25, "!>", start).IndexOf("!>") + 2;
			}
			var text = TextBefore(25, "<!", start);
			return text.LastIndexOf("<!") - text.Length;
		}

		/// <summary>
		/// Builds text run by run going left from start and stops at the document start, once "tag"
		/// is seen, or once at least "length" characters are gathered. Whole runs are added, so the
		/// result can be longer than "length".
		/// </summary>
		private string TextBefore(int length, string tag = null, TextPointer start = null)
		{
			var find = "";
			start = start ?? CaretPosition;
			while (start != null)
			{
				find = start.GetTextInRun(LogicalDirection.Backward) + find;
				start = start.GetNextContextPosition(LogicalDirection.Backward);
				// The check runs after a whole run is added, so one long run can carry the result
				// well past both "length" and the tag.
				if (find.Length >= length || (tag != null && find.Contains(tag)))
				{
					break;
				}
			}
			return find;
		}

		/// <summary>
		/// Forward twin of TextBefore: appends run text to the right of start until the same stop
		/// conditions hold.
		/// </summary>
		private string TextAfter(int length, string tag = null, TextPointer start = null)
		{
			var find = "";
			start = start ?? CaretPosition;
			while (start != null)
			{
				find += start.GetTextInRun(LogicalDirection.Forward);
				start = start.GetNextContextPosition(LogicalDirection.Forward);
				if (find.Length >= length || (tag != null && find.Contains(tag)))
				{
					break;
				}
			}
			return find;
		}
		#endregion
		/// <summary>
		/// Runs the named WPF EditingCommand on this control. A non-string parameter becomes null
		/// through "as", and it and unknown names match no case and do nothing.
		/// </summary>
		private void EditingCommandsExecution(object command)
		{
			switch (command as string)
			{
				case "AlignCenter":
					EditingCommands.AlignCenter.Execute(20, this);
					break;
				case "AlignJustify":
					EditingCommands.AlignJustify.Execute(null, this);
					break;
				case "AlignRight":
					EditingCommands.AlignRight.Execute(20, this);
					break;
				case "AlignLeft":
					EditingCommands.AlignLeft.Execute(20, this);
					break;
				case "MoveUpByLine":
					EditingCommands.MoveUpByLine.Execute(null, this);
					break;
				case "MoveDownByLine":
					EditingCommands.MoveDownByLine.Execute(null, this);
					break;
				case "MoveToLineEnd":
					EditingCommands.MoveToLineEnd.Execute(null, this);
					break;
				case "MoveToLineStart":
					EditingCommands.MoveToLineStart.Execute(null, this);
					break;
				case "MoveLeftByCharacter":
					EditingCommands.MoveLeftByCharacter.Execute(null, this);
					break;
				case "MoveRightByCharacter":
					EditingCommands.MoveRightByCharacter.Execute(null, this);
					break;
				case "MoveLeftByWord":
					EditingCommands.MoveLeftByWord.Execute(null, this);
					break;
				case "MoveRightByWord":
					EditingCommands.MoveRightByWord.Execute(null, this);
					break;
				case "MoveUpByParagraph":
					EditingCommands.MoveUpByParagraph.Execute(null, this);
					break;
				case "MoveDownByParagraph":
					EditingCommands.MoveDownByParagraph.Execute(null, this);
					break;
				case "MoveUpByPage":
					EditingCommands.MoveUpByPage.Execute(null, this);
					break;
				case "MoveDownByPage":
					EditingCommands.MoveDownByPage.Execute(null, this);
					break;
				case "MoveToDocumentEnd":
					EditingCommands.MoveToDocumentEnd.Execute(null, this);
					break;
				case "MoveToDocumentStart":
					EditingCommands.MoveToDocumentStart.Execute(null, this);
					break;
				case "Delete":
					EditingCommands.Delete.Execute(null, this);
					break;
				case "DeleteNextWord":
					EditingCommands.DeleteNextWord.Execute(null, this);
					break;
				case "DeletePreviousWord":
					EditingCommands.DeletePreviousWord.Execute(null, this);
					break;
				case "CorrectSpellingError":
					EditingCommands.CorrectSpellingError.Execute(null, this);
					break;
				case "IgnoreSpellingError":
					EditingCommands.IgnoreSpellingError.Execute(null, this);
					break;
				case "ToggleInsert":
					EditingCommands.ToggleInsert.Execute(null, this);
					break;
				case "Backspace":
					EditingCommands.Backspace.Execute(null, this);
					break;
				case "EnterLineBreak":
					EditingCommands.EnterLineBreak.Execute(null, this);
					break;
				case "EnterParagraphBreak":
					EditingCommands.EnterParagraphBreak.Execute(null, this);
					break;
				case "TabBackward":
					EditingCommands.TabBackward.Execute(null, this);
					break;
				case "TabForward":
					EditingCommands.TabForward.Execute(null, this);
					break;
				case "IncreaseIndentation":
					EditingCommands.IncreaseIndentation.Execute(null, this);
					break;
				case "DecreaseIndentation":
					EditingCommands.DecreaseIndentation.Execute(null, this);
					break;
				case "ToggleBullets":
					EditingCommands.ToggleBullets.Execute(20, this);
					break;
				case "ToggleNumbering":
					EditingCommands.ToggleNumbering.Execute(20, this);
					break;
				case "IncreaseFontSize":
					EditingCommands.IncreaseFontSize.Execute(20, this);
					break;
				case "DecreaseFontSize":
					EditingCommands.DecreaseFontSize.Execute(20, this);
					break;
				case "ToggleBold":
					EditingCommands.ToggleBold.Execute(null, this);
					break;
				case "ToggleItalic":
					EditingCommands.ToggleItalic.Execute(null, this);
					break;
				case "ToggleSubscript":
					EditingCommands.ToggleSubscript.Execute(null, this);
					break;
				case "ToggleSuperscript":
					EditingCommands.ToggleSuperscript.Execute(null, this);
					break;
				case "ToggleUnderline":
					EditingCommands.ToggleUnderline.Execute(null, this);
					break;
				case "SelectUpByLine":
					EditingCommands.SelectUpByLine.Execute(null, this);
					break;
				case "SelectDownByLine":
					EditingCommands.SelectDownByLine.Execute(null, this);
					break;
				case "SelectToLineEnd":
					EditingCommands.SelectToLineEnd.Execute(null, this);
					break;
				case "SelectToLineStart":
					EditingCommands.SelectToLineStart.Execute(null, this);
					break;
				case "SelectLeftByCharacter":
					EditingCommands.SelectLeftByCharacter.Execute(null, this);
					break;
				case "SelectRightByCharacter":
					EditingCommands.SelectRightByCharacter.Execute(null, this);
					break;
				case "SelectLeftByWord":
					EditingCommands.SelectLeftByWord.Execute(null, this);
					break;
				case "SelectRightByWord":
					EditingCommands.SelectRightByWord.Execute(null, this);
					break;
				case "SelectUpByParagraph":
					EditingCommands.SelectUpByParagraph.Execute(null, this);
					break;
				case "SelectDownByParagraph":
					EditingCommands.SelectDownByParagraph.Execute(null, this);
					break;
				case "SelectUpByPage":
					EditingCommands.SelectUpByPage.Execute(null, this);
					break;
				case "SelectDownByPage":
					EditingCommands.SelectDownByPage.Execute(null, this);
					break;
				case "SelectToDocumentEnd":
					EditingCommands.SelectToDocumentEnd.Execute(null, this);
					break;
				case "SelectToDocumentStart":
					EditingCommands.SelectToDocumentStart.Execute(null, this);
					break;
			}
		}
	}
}
