/*
 * Holds a text print element whose content lives in an editable FlowDocument and is persisted to
 * JSON as an RTF string through Text. When IsPrinting switches to true, the editable document is
 * deep-copied into a separate print document and macros are replaced only in that copy, so the
 * edited text keeps its macros. Load builds the views that bind to this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Localization.Properties;
using Common.Print.Documents;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Formatting = Newtonsoft.Json.Formatting;

namespace Common.Print.ViewModels.Standard
{
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
	public class PrintTextElementViewModel : PrintElementViewModel, IBindableRichTextBoxViewModel
	{
		private bool m_isTextFormattingPopupOpen;
		private readonly FlowDocument m_flowDocument = new FlowDocument();
		private readonly FlowDocument m_flowDocumentPrint = new FlowDocument();
		private TextMacroProcessor m_macroProcessor;
		private bool m_isTextScaleable = true;

		public PrintTextElementViewModel()
		{
			Name = PrintModuleResources.CommonTextHeader;
			GroupId = "General";
			HasTextTools = true;
			HasHorizontalAlignment = true;
		}

		public override double? DefaultWidth { get { return 300; } }

		public override double? DefaultHeight { get { return 70; } }

		public override bool IsPrinting
		{
			get
			{
				return base.IsPrinting;
			}
			set
			{
				// Replacement runs only when the flag actually changes to true, so setting true
				// again does not rebuild the print copy.
				if (IsPrinting != value)
				{
					base.IsPrinting = value;
					if (value)
					{
						MacroReplacement();
					}
				}
			}
		}

		public Command EditingCommandButtonClick { get; private set; }

		public override IClient Client
		{
			get
			{
				// The client is taken from the first session that has one, or null when Sessions
				// is null or holds no client; the base value set below is not read here.
				return Sessions?.Where(x => x.Client != null)
					.Select(x => x.Client)
					.FirstOrDefault();
			}
			set
			{
				base.Client = value;
			}
		}

		public override IUser User
		{
			get
			{
				return base.User;
			}
			set
			{
				base.User = value;
			}
		}

		public override IList<ISession> Sessions
		{
			get
			{
				return base.Sessions;
			}
			set
			{
				base.Sessions = value;
			}
		}

		[Newtonsoft.Json.JsonProperty]
		public virtual string Text
		{
			get
			{
				// A document with no text yields null rather than an empty RTF string.
				TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
				if (string.IsNullOrEmpty(textRange.Text))
				{
					return null;
				}
				string text;

				using (MemoryStream ms = new MemoryStream())
				{
					textRange.Save(ms, DataFormats.Rtf);
					text = Encoding.Default.GetString(ms.ToArray());
				}

				return text;
			}

			set
			{
				// Null or whitespace input clears the document instead of trying to parse it as
				// RTF.
				if (!string.IsNullOrWhiteSpace(value))
				{
					using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(value)))
					{
						TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
						textRange.Load(stream, DataFormats.Rtf);
					}
				}
				else
				{
					Document.Blocks.Clear();
				}
				OnPropertyChanged(nameof(Text));
			}
		}

		public bool IsTextFormattingPopupOpen
		{
			get
			{
				return m_isTextFormattingPopupOpen;
			}
			set
			{
				SetProperty(value, ref m_isTextFormattingPopupOpen, nameof(IsTextFormattingPopupOpen));
			}
		}

		public FlowDocument Document
		{
			get { return m_flowDocument; }
		}

		public FlowDocument DocumentPrint
		{
			get { return m_flowDocumentPrint; }
		}

		Action IBindableRichTextBoxViewModel.TextChanged
		{
			get
			{
				// Any edit in the bound rich text box flags the element as having unsaved data.
				return () => { HasUnsavedData = true; };
			}
		}

		[Newtonsoft.Json.JsonProperty]
		public bool IsTextScaleable
		{
			get
			{
				return m_isTextScaleable;
			}
			set
			{
				SetProperty(value, ref m_isTextScaleable, nameof(IsTextScaleable));
			}
		}

		public override bool Load(bool printing)
		{
			base.Load(printing);

			// A new content view is created on every load, while the settings view below is built
			// once and only outside printing.
			Content = new PrintTextElementView(this);

			if (!printing && SettingsView == null)
			{
				SettingsView = new TextElementSettingsView(this);
			}

			return true;
		}

		public TextMacroProcessor MacroProcessor
		{
			// Created lazily on first use and then reused for this element.
			get { return m_macroProcessor ?? (m_macroProcessor = new TextMacroProcessor(this)); }
		}

		private void MacroReplacement()
		{
			// Clearing first matters because the clone appends at the end of the print document,
			// so old content would otherwise stay ahead of the new copy.
			DocumentPrint.Blocks.Clear();
			DeepCloneDocument(Document, DocumentPrint);
			MacroProcessor.MacroReplacement(DocumentPrint);
		}

		private static void DeepCloneDocument(FlowDocument from, FlowDocument to)
		{
			// Create a deep copy of the document
			TextRange textRange = new TextRange(@from.ContentStart, @from.ContentEnd);
			using (MemoryStream ms = new MemoryStream())
			{
				// XamlPackage keeps the full flow content, including embedded images, for the
				// round trip.
				textRange.Save(ms, DataFormats.XamlPackage);
				// The stream is rewound so the load reads the package from its start.
				ms.Position = 0;
				TextRange destRange = new TextRange(to.ContentEnd, to.ContentEnd);
				destRange.Load(ms, DataFormats.XamlPackage);
			}
		}
	}
}
