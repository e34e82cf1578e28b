using UnityEngine;

namespace Assets.Scripts
{
	/// <summary>
	/// A player's portrait in its frame; SetData names the portrait sprite (an avatar icon or a
	/// Facebook picture's atlas).
	/// </summary>
	public class FUIAvatar : FNode
	{
		protected FSprite mPortrait;
		protected FSlicedSprite mFrame;

		public FUIAvatar(string name) : base(name)
		{
			mPortrait = new FSprite(name + ".Portrait", "BlackSquare.png");
			mPortrait.SetParent(this);
			mFrame = new FSlicedSprite(name + ".Frame", "FrameAvatar.png");
			mFrame.SetParent(this);
		}

		public void Layout(Vector2 size)
		{
			mFrame.DockInside(this, InnerDock.Center, size);
			mPortrait.DockInside(this, InnerDock.Center, size * 0.85f);
		}

		public void SetData(string avatarName)
		{
			if (!string.IsNullOrEmpty(avatarName))
			{
				mPortrait.SetSprite(avatarName);
			}
		}
	}
}

/// <summary>
/// A button showing the player's portrait (its background) in an avatar frame.
/// </summary>
public class FUIAvatarButton : FUIButton
{
	protected FSlicedSprite mFrame;

	public FUIAvatarButton(string name, string portrait) : base(name)
	{
		SetBackground(portrait);
		mFrame = new FSlicedSprite(name + ".Frame", "FrameAvatar.png");
		mFrame.SetParent(this);
	}

	public void Layout(Vector2 size)
	{
		mFrame.DockInside(this, InnerDock.Center, size);
	}
}
