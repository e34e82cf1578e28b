/*
 * Builds the game's standard UI buttons from shared sizes, fonts, colors and textures. Each
 * Allocate method creates a named button, sets its background, attaches the release handler, and
 * sets its text from the localized string for the given ID. When the lookup comes back null or
 * empty, the ID itself is shown instead. The size and offset properties expose layout constants
 * for HUD square buttons and the back button. LayoutAndStackButton adds a button to a node stack
 * at the page shell's stack size.
 */
using UnityEngine;
using System;

namespace FUI
{
    internal static class Buttons
    {
        //--------------------
        // Macros
        //--------------------

        static readonly Color cButtonForegroundColor = Colors.UIBody;

        /// <summary>
        /// Both sides use the same constant, so the button is square, 72 by 72.
        /// </summary>
        public static Vector2 HUDSquareButtonSize { get { return new Vector2(cHUDSquareButtonSize, cHUDSquareButtonSize); } }

        public static Vector2 HUDSquareButtonOffset { get { return new Vector2(cHUDSquareButtonOffset, cHUDSquareButtonOffset); } }

        /// <summary>
        /// Y is negative and lies 16 beyond the HUD offset: with these constants the result is (32,
        /// -32).
        /// </summary>
        public static Vector2 BackButtonOffset { get { return new Vector2(cBackButtonOffset, -cHUDSquareButtonOffset - 16.0f); } }

        public static Vector2 BackButtonSize { get { return new Vector2(cBackButtonSize, cBackButtonSize); } }

        /// <summary>
        /// The backing field reads Colors.UIBody once, when the class is initialized. Color is a
        /// struct, so later changes to the UIBody entry do not show up here.
        /// </summary>
        public static Color ButtonForegroundColor { get { return cButtonForegroundColor; } }
        public static string ButtonFont { get { return cButtonFont; } }
        public static float ButtonPointSize { get { return cButtonPointSize; } }

        const float cHUDSquareButtonSize = 72.0f;
        const float cBackButtonOffset = 32.0f;
        const float cHUDSquareButtonOffset = 16.0f;

        const string cButtonFont = "DefaultStyleStroke";
        const float cButtonPointSize = 36.0f;
        const float cBackButtonSize = 72.0f;

        /// <summary>
        /// Numbering starts at 1, so value 0, the type's default, is not a named member and falls
        /// into the blue default branch of AllocateStandardButton.
        /// </summary>
        public enum StandardButtonBackgroundColor
        {
            cBlue = 1,
            cGreen,
            cRed
        }

        const string cButtonBackgroundTextureBlue = "SpindleButtonBlue.png";
        const string cButtonBackgroundTextureHighlightBlue = "SpindleButtonBlue.png";

        const string cButtonBackgroundTextureGreen = "SpindleButtonGreen.png";
        const string cButtonBackgroundTextureHighlightGreen = "SpindleButtonGreen.png";

        const string cButtonBackgroundTextureRed = "SpindleButtonRed.png";
        const string cButtonBackgroundTextureHighlightRed = "SpindleButtonRed.png";

        const string cBuyPackButtonFont = "DefaultStyleLight";
        const float cBuyPackButtonPointSize = 36.0f;

        //--------------------
        // Public Static
        //--------------------

        public static FUIButton AllocateStandardButton(string stringId, Action<FUIButton, FTouch> onRelease)
        {
            // Shorthand for a blue button that does not want focus.
            return AllocateStandardButton(stringId, onRelease, false, StandardButtonBackgroundColor.cBlue);
        }

        public static FUIButton AllocateStandardButton(string stringId, Action<FUIButton, FTouch> onRelease, bool wantsFocus, StandardButtonBackgroundColor color = StandardButtonBackgroundColor.cBlue)
        {
            // The node name is "Button_" plus the string ID, so two buttons built from the same ID
            // get the same name.
            FUIButton button = new FUIButton("Button_" + stringId);

            // Within each color, the background, focus and non-focus sprites all name the same
            // texture.
            switch(color)
            {
                case StandardButtonBackgroundColor.cGreen:
                    button.SetBackground(cButtonBackgroundTextureGreen);
                    button.NonFocusBackgroundSprite = cButtonBackgroundTextureGreen;
                    button.FocusBackgroundSprite = cButtonBackgroundTextureGreen;
                    break;

                case StandardButtonBackgroundColor.cRed:
                    button.SetBackground(cButtonBackgroundTextureRed);
                    button.NonFocusBackgroundSprite = cButtonBackgroundTextureRed;
                    button.FocusBackgroundSprite = cButtonBackgroundTextureRed;
                    break;

                case StandardButtonBackgroundColor.cBlue:
                // Blue and any value outside the named members both end up here.
                default:
                    button.SetBackground(cButtonBackgroundTextureBlue);
                    button.NonFocusBackgroundSprite = cButtonBackgroundTextureBlue;
                    button.FocusBackgroundSprite = cButtonBackgroundTextureBlue;
                    break;
            }

            button.SetForegroundColor(ButtonForegroundColor);

            if(onRelease != null)
                button.AddHandleRelease(onRelease);

            button.WantsFocus = wantsFocus;

            string label = FLoc.GetString(stringId);
            string labelToShow = string.IsNullOrEmpty(label) ? stringId : label;
            button.SetText(labelToShow, ButtonFont, ButtonPointSize, 14.0f);

            return button;
        }

        public static FUIButton AllocateStandardButton2(string stringId, Action<FUIButton, FTouch> onRelease)
        {
            return AllocateStandardButton2(stringId, onRelease, false);
        }

        public static FUIButton AllocateStandardButton2(string stringId, Action<FUIButton, FTouch> onRelease, bool wantsFocus)
        {
            // Names the node with a dot instead of an underscore, and sets both focus sprites to
            // string.Empty instead of the blue texture.
            FUIButton button = new FUIButton("Button." + stringId);
            button.SetBackground(cButtonBackgroundTextureBlue);
            button.FocusBackgroundSprite = string.Empty;
            button.NonFocusBackgroundSprite = string.Empty;
            // Looks up UIBody at call time rather than using the value cached in
            // cButtonForegroundColor.
            button.SetForegroundColor(FColorNames.Get("UIBody"));

            if(onRelease != null)
                button.AddHandleRelease(onRelease);

            button.WantsFocus = wantsFocus;

            string label = FLoc.GetString(stringId);
            string labelToShow = string.IsNullOrEmpty(label) ? stringId : label;
            button.SetText(labelToShow, cButtonFont, ButtonPointSize, 14.0f);

            return button;
        }

        public static FUIToggleButton AllocateToggleButton(string stringId, bool initialValue, float textPointSize, float textWidth, float textOffset, Action<FUIButton, FTouch> handler, bool debugMe = false)
        {
            FUIToggleButton toggleButton = new FUIToggleButton("Button_" + stringId);
            toggleButton.SetDebugMeRecursive(debugMe);
            // The checked state shows ButtonOn.png as foreground and the unchecked state shows
            // ButtonOff.png.
            toggleButton.SetForeground("ButtonOn.png");
            toggleButton.SetForegroundUnchecked("ButtonOff.png");
            toggleButton.AddHandleRelease(handler);

            string label = FLoc.GetString(stringId, false);
            string labelToShow = string.IsNullOrEmpty(label) ? stringId : label;
            // Uses the caller's point size, width and offset rather than the shared button font
            // settings.
            toggleButton.SetText(labelToShow, "DefaultStyle", textPointSize, textWidth, true, textOffset);

            toggleButton.Checked = initialValue;

            return toggleButton;
        }

        public static FUIButton AllocateBuyPackButton(string stringId, string costStringId, Action<FUIButton, FTouch> onRelease)
        {
            FUIButton button = new FUIButton("Button_" + stringId);
            button.SetBackground("SpindleButtonCards.png");

            if(onRelease != null)
                button.AddHandleRelease(onRelease);

            button.WantsFocus = false;

            string label = FLoc.GetString(stringId);
            string labelToShow = string.IsNullOrEmpty(label) ? stringId : label;
            button.SetText(labelToShow, cBuyPackButtonFont, cBuyPackButtonPointSize, 14.0f);
            button.SetTextWrap(true);
            button.JustifyText(FNode.Sides.Left, FNode.Sides.Middle);

            string costLabel = FLoc.GetString(costStringId);
            string costLabelToShow = string.IsNullOrEmpty(costLabel) ? costStringId : costLabel;

            // The cost label is a child sized to fill the button and justified to its bottom edge,
            // while the pack name above is wrapped and justified left and middle.
            FLabel priceLabel = new FLabel("cost_string", cBuyPackButtonFont, costLabelToShow, cBuyPackButtonPointSize);
            priceLabel.SetParent(button);
            priceLabel.ExpandToFill(button);
            priceLabel.JustificationY = FNode.Sides.Bottom;

            return button;
        }

        public static FUIButton AllocatePunchCardButton(Action<FUIButton, FTouch> onRelease)
        {
            FUIButton button = new FUIButton("Button_PunchCard");
            button.SetBackground("SpindleButtonBlue.png");

            if(onRelease != null)
                button.AddHandleRelease(onRelease);

            button.WantsFocus = false;

            // Starts with empty text; only the buy-pack font, its size and the UITitle color are
            // set here.
            button.SetText("", cBuyPackButtonFont, cBuyPackButtonPointSize, 14.0f);
            button.SetForegroundColor(FColorNames.Get("UITitle"));

            return button;
        }

        public static void LayoutAndStackButton(FUIButton button, FNodeStack addToStack)
        {
            // Every stacked button gets the page shell's fixed stack size.
            addToStack.StackChild(button, FPageShell.cStackButtonSize);
        }
    }
}
