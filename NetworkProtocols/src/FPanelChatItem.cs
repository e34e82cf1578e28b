using System;

using UnityEngine;
using NetworkProtocols;

/// <summary>
/// A panel (meaning it can be added to lists) that displays information about chat messages.
/// </summary>
public class FPanelChatItem : FUIScrollListItem
{
	// Display elements
	protected FLabel mTextLabel;

	/// <summary>
	/// Font is larger on small mobile screens so chat stays readable.
	/// </summary>
	public FPanelChatItem(string text, DateTime timeStamp)
	{
		float fontSize = FApp.OnMobileSmallScreen() ? 48f : 36f;
		mTextLabel = new FLabel("DefaultStyleLight", string.Empty, fontSize, false);
		mTextLabel.JustificationX = Sides.Left;
		mTextLabel.JustificationY = Sides.Bottom;
		mTextLabel.Text = text;
		mTextLabel.Wrap = true;
		mTextLabel.SetParent(this);
		TimeStamp = timeStamp;
	}
	
	public DateTime TimeStamp { get; protected set; }
	
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

	/// <summary>
	/// The item grows to fit wrapped text but never shrinks below its current ItemSize height.
	/// </summary>
	public override void Layout()
	{
		mTextLabel.ClipWidth = ItemSize.x;
		float height = ItemSize.y;
		if (!String.IsNullOrEmpty(mTextLabel.Text))
		{
			if (mTextLabel.TextHeight > ItemSize.y)
			{
				height = mTextLabel.TextHeight;
			}
		}
		
		ItemSize = new Vector2(ItemSize.x, height);

		mTextLabel.DockInside(this, InnerDock.Left, ItemSize);
	}

	public void SetText(string text)
	{
		if (mTextLabel == null)
		{
			return;
		}
		mTextLabel.Text = text;
	}

	public enum Types
	{
		None,		//!< Not used.
		Chat,		//!< A general chat message.
	};
}
