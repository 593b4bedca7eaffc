/*
 * Shows a popup with a title, a column of buttons built from strings, and optional cancel and
 * destruction labels, and closes with the chosen text as its result. The constructor sets up the
 * title and footer labels. SetupParamList then fills the button area and stores the strings that
 * GetHeight uses, so a positive height is returned only after a non-empty call to SetupParamList.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Runtime.CompilerServices;

namespace ENST;

public partial class ActionSheetPopup : Popup
{
	private string[] _buttons;
	public int TITLE_HEIGHT = 60;
	public int ITEM_HEIGHT = 44;
	public int FOOTER_HEIGHT = 76;
	/// <summary>
	/// Set on the first press of any list button and never cleared, so repeated presses close the
	/// popup only once.
	/// </summary>
	private bool _isBtnPressed = false;

	public ActionSheetPopup()
	{
		InitializeComponent();
	}
	public ActionSheetPopup(string title, string cancel, string destruction)
	{
		InitializeComponent();

		if (title != null)
		{
			this.titleLabel.Text = title;
		}
		if (cancel != null)
		{
			// The cancel label stays visible only when both cancel and destruction are non-null;
			// otherwise it is hidden.
			if (destruction != null)
			{
				this.cancelLabel.Text = cancel;
			}
			else
			{
				this.cancelLabel.IsVisible = false;
			}
		}
		else
		{
			this.cancelLabel.IsVisible = false;
		}
		if (destruction != null)
		{
			this.destructionLabel.Text = destruction;
		}
		else
		{
			this.destructionLabel.IsVisible = false;
		}
	}
	public bool SetupParamList(params string[] buttons)
	{
		// An empty list returns false and leaves the existing buttons and _buttons unchanged.
		if (buttons.Length == 0)
		{
			return false;
		}

		this.buttonsArea.Children.Clear();
		foreach (var button in buttons)
		{
			this.buttonsArea.Children.Add(CreateSelectItemArea(button));
		}

		_buttons = buttons;
		return true;
	}
	private StackLayout CreateSelectItemArea(string button)
	{
		StackLayout stackLayout = new StackLayout()
		{
			Orientation = StackOrientation.Vertical,
			HorizontalOptions = LayoutOptions.Fill,
			Padding = new Thickness(5),
			Margin = new Thickness(1)
		};

		Label labelButton = new Label
		{
			Text = button,
			TextColor = Colors.Black,
			FontAttributes = FontAttributes.Bold,
			FontSize = 15,
			HeightRequest = 20,
			Padding = new Thickness(5, 1, 10, 1)
		};

		Button btn = new Button
		{
			Text = button,
			TextColor = Colors.Black,
			WidthRequest = 240,
			HeightRequest = 32
		};
		btn.Pressed += (s, e) =>
		{
			if (_isBtnPressed)
				return;
			_isBtnPressed = true;
			// The pressed button's own text becomes the popup's result.
			this.Close(button);
		};

		stackLayout.Children.Add(btn);

		return stackLayout;
	}
	public double GetHeight()
	{
		double height = -1;

		if (_buttons != null && _buttons.Length > 0)
		{
			// For example, three buttons give 60 + 44 * 3 + 76 = 268; without buttons the method
			// returns -1.
			height = TITLE_HEIGHT + ITEM_HEIGHT * _buttons.Length + FOOTER_HEIGHT;
		}

		return height;

	}

	protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		base.OnPropertyChanged(propertyName);
	}

    private void Cancel_Clicked(object sender, EventArgs e)
    {
        this.Close(cancelLabel.Text);
    }

    private void Destruction_Clicked(object sender, EventArgs e)
	{
		this.Close(destructionLabel.Text);
	}
}
