/*
 * Shows an alert with a title, a message, an accept button and an optional cancel button. Its
 * result is true or false when cancel is shown, and no result otherwise. GetPopupHeight estimates
 * the height from the message text.
 */
using CommunityToolkit.Maui.Views;
using System;

namespace ENST;

public partial class AlertDialogPopup : Popup
{
	private const double PopupWidth = 420;
	private const double TitleHeight = 56;
	private const double FooterHeight = 72;
	private const double LineHeight = 22;
	private const int ApproxCharsPerLine = 28;

	public AlertDialogPopup(string title, string message, string accept, string cancel = null)
	{
		InitializeComponent();

		titleLabel.Text = title;
		messageLabel.Text = message;
		acceptButton.Text = accept;

		if (string.IsNullOrWhiteSpace(cancel))
		{
			cancelButton.IsVisible = false;
		}
		else
		{
			cancelButton.Text = cancel;
		}
	}

	public double GetPopupHeight()
	{
		var text = messageLabel.Text ?? string.Empty;
		var logicalLines = text.Split('\n').Length;
		var estimatedWrappedLines = 0;
		foreach (var line in text.Split('\n'))
		{
			// Each line counts as at least one line, so a 60-character line counts ceil(60 / 28) =
			// 3 and an empty line counts 1.
			estimatedWrappedLines += Math.Max(1, (int)Math.Ceiling(line.Length / (double)ApproxCharsPerLine));
		}

		var totalLines = Math.Max(logicalLines, estimatedWrappedLines);
		// A one-line message such as "Hello" gives 56 + 72 + 48 + 22 = 198.
		return TitleHeight + FooterHeight + 48 + totalLines * LineHeight;
	}

	private void Accept_Clicked(object sender, EventArgs e)
	{
		// Only a visible cancel button makes accept return true; an accept-only alert closes with
		// no result.
		if (cancelButton.IsVisible)
		{
			Close(true);
		}
		else
		{
			Close();
		}
	}

	private void Cancel_Clicked(object sender, EventArgs e)
	{
		Close(false);
	}
}
