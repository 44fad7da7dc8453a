/*
 * Legend view code-behind; when the comment editor opens, focus moves into its text box.
 */
using System;
using System.Windows.Controls;
using Modules.BaseModule.ViewModels.Aud;

namespace Modules.BaseModule.Views.Aud
{
	public partial class AudiogramLegendView
	{
		public AudiogramLegendView()
		{
			InitializeComponent();
		}

		private void EditComment_OnOpened(object sender, EventArgs e)
		{
			CommentTextBox.Focus();
		}
	}
}
