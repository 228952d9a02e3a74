using BELRIRA.Legacy.Assets.Constants;
using Microsoft.Xna.Framework;


namespace BELRIRA.Assets
{
    //
    // Summary:
    //		Legacy color palette used by a number of legacy parts.
    //
    //		Realistically, colors that can be reused by multiple parts should be represented
    //		here. This would make it much easier to tweak colors and maintain style guides.
    //
    internal static class Colors
    {
        //
        // Summary:
        //		A map of hex values that HTML supports for styling certain text.
        internal const string HtmlMessage_Flavor = "111";
        internal const string HtmlText_System = "247";
        internal const string HtmlText_Speech = "555";
        internal const string HtmlText_Party = "33c";
        internal const string HtmlText_Guild = "383";
        internal const string HtmlText_Whisper = "838";
        internal const string HtmlText_Emote = "080";
        internal const string HtmlText_Global = "850";
        internal const string HtmlText_Combat = "111";
        internal const string HtmlText_CombatHarmful = "f64";
        internal const string HtmlText_CombatBeneficial = "46f";
        internal const string HtmlText_ManaRestorePurple = "80a";
        internal const string HtmlText_HealthRestoreBlue = "27c";
        internal const string HtmlText_AchievementYellow = "a80";

        internal static Color GetColorFromClass(ECharacterClass charClass)
        {
            switch (charClass)
            {
                case ECharacterClass.Barbarian: return BarbarianBrown;
                case ECharacterClass.Knight: return KnightYellow;
                case ECharacterClass.Ranger: return RangerGreen;
                case ECharacterClass.Thief: return ThiefRed;
                case ECharacterClass.Cleric: return ClericBlue;
                case ECharacterClass.Wizard: return WizardPurple;
                default: return GreyDark;
            }
        }

        internal static Color GetColorFromClassLight(ECharacterClass charClass)
        {
            switch (charClass)
            {
                case ECharacterClass.Barbarian: return BarbarianBrownLight;
                case ECharacterClass.Knight: return KnightYellowLight;
                case ECharacterClass.Ranger: return RangerGreenLight;
                case ECharacterClass.Thief: return ThiefRedLight;
                case ECharacterClass.Cleric: return ClericBlueLight;
                case ECharacterClass.Wizard: return WizardPurpleLight;
                default: return GreyDark;
            }
        }
        internal static Color GetColorFromClassDark(ECharacterClass charClass)
        {
            switch (charClass)
            {
                case ECharacterClass.Barbarian: return BarbarianBrownDark;
                case ECharacterClass.Knight: return KnightYellowDark;
                case ECharacterClass.Ranger: return RangerGreenDark;
                case ECharacterClass.Thief: return ThiefRedDark;
                case ECharacterClass.Cleric: return ClericBlueDark;
                case ECharacterClass.Wizard: return WizardPurpleDark;
                default: return GreyDark;
            }
        }

        //
        // Summary:
        //		Converts a 24-bit color to an HTML Hex value.
        internal static string GetHexFromColor(Color color, float changeValue = 1)
        {
            // Lighten the pixel.
            if (changeValue != 1)
            {
                color.R = (byte)MathHelper.Clamp((color.R * changeValue), 0, 255);
                color.G = (byte)MathHelper.Clamp((color.G * changeValue), 0, 255);
                color.B = (byte)MathHelper.Clamp((color.B * changeValue), 0, 255);
            }

            // Return
            return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
        internal static Color ModifyColor(Color color, float changeValue = 1)
        {
            // Adjust the color.
            if (changeValue != 1)
            {
                color.R = (byte)MathHelper.Clamp((color.R * changeValue), 0, 255);
                color.G = (byte)MathHelper.Clamp((color.G * changeValue), 0, 255);
                color.B = (byte)MathHelper.Clamp((color.B * changeValue), 0, 255);
            }

            return color;
        }

        internal static Color PremultiplyAlpha(Color color, float alpha)
        {
            // Opaque check.
            if (alpha >= 1) return color;

            // Transparent check.
            if (alpha <= 0) return Color.Transparent;

            color.R = (byte)MathHelper.Clamp(color.R * alpha, 0, 255);
            color.G = (byte)MathHelper.Clamp(color.G * alpha, 0, 255);
            color.B = (byte)MathHelper.Clamp(color.B * alpha, 0, 255);
            color.A = (byte)MathHelper.Clamp(color.A * alpha, 0, 255);

            return color;
        }

        // Summary:
        //		There are two pathways for colors here. The legacy pathway, partly mis-named 'ui',
        //      	mimics the exact palette used in the old clients. This color style is inherently 
        //      	a duotone style with limited colors, all bright and high contrast.
        //
        // 		The neutral style, prefixed with 'uiNeutral', used a lesser palette a more natural 
        //      	set of tones. Colors are assigned a specific roles, like window focus, grounds, 
        //      	text, etc. This is similar to more modern UIs and color themes.

        //
        // Summary:
        //		Standard colors that are applied to the base game.
        internal static readonly Color GameFont = Color.White;
        internal static readonly Color GameWindowBackground = new Color(0, 48, 64);

        // Summary:
        //		A certain subsection of colors for editors, because their color usage is drastically different.
        //      	It would make more sense to recolor existing editors,
        //
        // Deprecated: use uiNewField in the long run, this is mainly used for editors
        internal static Color BlueLight = new Color(113, 130, 255);
        // Deprecated
        internal static Color BlueDark = new Color(36, 65, 231);
        internal static Color PurpleLight = new Color(170, 146, 203);
        internal static Color PurpleDark = new Color(107, 85, 150);
        internal static Color PurpleDarker = new Color(82, 60, 125);

        // These are colors that match classes, legacy building block
        // Summary:
        //		Class colors.
        internal static Color BarbarianBrown = new Color(150, 101, 69);
        internal static Color KnightYellow = new Color(174, 101, 0);
        internal static Color RangerGreen = new Color(101, 146, 77);
        internal static Color ThiefRed = new Color(186, 48, 40);
        internal static Color ClericBlue = new Color(40, 117, 199);
        internal static Color WizardPurple = new Color(121, 12, 158);

        internal static Color BarbarianBrownLight = new Color(170, 113, 81);
        internal static Color KnightYellowLight = new Color(255, 190, 0);
        internal static Color RangerGreenLight = new Color(130, 170, 93);
        internal static Color ThiefRedLight = new Color(186, 48, 40);
        internal static Color ClericBlueLight = new Color(48, 134, 211);
        internal static Color WizardPurpleLight = new Color(178, 60, 207);

        internal static Color BarbarianBrownDark = new Color(109, 69, 48);
        internal static Color KnightYellowDark = new Color(120, 48, 0);
        internal static Color RangerGreenDark = new Color(56, 105, 48);
        internal static Color ThiefRedDark = new Color(97, 24, 20);
        internal static Color ClericBlueDark = new Color(28, 89, 178);
        internal static Color WizardPurpleDark = new Color(80, 6, 120);

        internal static Color SkillSheetBrown = new Color(130, 85, 56);
        internal static Color SkillSheetBrownDark = new Color(109, 69, 48);
        internal static Color SkillSheetBrownDarker = new Color(73, 44, 28);

        // Summary:
        //		Superfluous colors that don't really belong anywhere better.
        internal static Color CharSheetGold = new Color(150, 85, 56);
        internal static Color InventoryBlue = new Color(32, 101, 186);
        internal static Color ItemMenuRed = new Color(120, 30, 30);

        // Summary:
        //		Legacy buildings blocks for coloring skill bars.
        internal static Color SkillRed = new Color(140, 40, 36);
        internal static Color SkillRedDark = new Color(97, 24, 20);
        internal static Color SkillGreen = new Color(106, 144, 78);
        internal static Color SkillGreenDark = new Color(46, 105, 48);
        internal static Color SkillBlue = new Color(40, 117, 199);
        internal static Color SkillBlueDark = new Color(28, 89, 178);

        // Summary:
        //		Rarity colors of item stats.
        internal static Color ItemQualityNormal = new Color(255, 255, 255);
        internal static Color ItemQualityMagic = new Color(17, 153, 255);
        internal static Color ItemQualityUnique = new Color(204, 170, 119);

        // Summary:
        //		Tooltip testing, based on Tibia's own tooltips.
        internal static Color TooltipRed = new Color(221, 85, 85);
        internal static Color TooltipGrey = new Color(170, 170, 170);


        // Summary:
        //		Grey palette for everything else.
        internal static Color ColorFFF = Color.White;
        internal static Color ColorEEE = new Color(238, 238, 238);
        internal static Color ColorDDD = new Color(221, 221, 221);
        internal static Color Color444 = new Color(68, 68, 68);
        internal static Color Color222 = new Color(34, 34, 34);
        internal static Color Color312 = new Color(51, 17, 34);

        // Summary:
        //		Window colors.
        /// <summary>
        /// Color of the 1px line around windows, including text inputs.
        /// </summary>
        internal static readonly Color UiWindowEdge = new Color(32, 32, 40);

        /// <summary>
        /// Background color of windows.
        /// </summary>
        internal static readonly Color UiWindowBackground = new Color(64, 64, 80);


        /// <summary>
        /// Color to use for types of text inside/at window backgrounds (and text inputs).
        /// </summary>
        internal static readonly Color UiWindowForeground = new Color(220, 220, 230);

        /// <summary>
        /// Color of the primary window that has mouse focus.
        /// </summary>
        internal static readonly Color UiWindowFocus = new Color(128, 120, 140);
        /// <summary>
        /// Color of windows with mouse focus but aren't the primary window.
        /// </summary>
        internal static readonly Color UiWindowFocusSecondary = new Color(108, 102, 120);

        /// <summary>
        /// Color of text on top of white elements.
        /// </summary>
        internal static readonly Color UiWindowFont = Color.Black;


        // Greyscale gradient
        internal static readonly Color Grey32 = new Color(32, 32, 32);
        internal static readonly Color Grey40 = new Color(40, 40, 40);
        internal static readonly Color Grey48 = new Color(48, 48, 48);
        internal static readonly Color Grey64 = new Color(64, 64, 64);
        internal static readonly Color Grey96 = new Color(96, 96, 96);

        internal static Color White = new Color(252, 252, 252);
        internal static Color WhiteOff = new Color(224, 224, 224);
        internal static Color GreyLightest = new Color(200, 200, 200);
        internal static Color GreyLighter = new Color(172, 172, 172);
        internal static Color GreyLight = new Color(158, 154, 154);
        internal static Color GreyMedium = new Color(130, 130, 130);
        internal static Color GreyDark = new Color(80, 80, 80);
        internal static Color Blackish = new Color(20, 20, 20);
        internal static Color EdgeBlack = new Color(16, 8, 4);

        internal static Color CancelRed = new Color(186, 48, 40);


        // Summary:
        //		Neutral (grey-purple) colors

        // Shadow color of a grey colored UI element
        internal static Color UiNeutralShadow = new Color(39, 46, 58);
        internal static Color UiNeutralShadowOffset = new Color(63, 82, 112);
        internal static Color UiNeutralMediumBlue = new Color(31, 45, 77);
        // Promiment text color, like titles
        internal static Color UiNeutralLightBlue = new Color(131, 141, 219);
        // Used for grey-purple windowing, this is the outter edges
        internal static Color UiNeutralDarkPurple = new Color(54, 44, 64);
        // Same usage as above, but slightly lighter
        internal static Color UiNeutralDarkPurpleLighter = new Color(60, 48, 70);
        // Color for 'inset' elements, like text inputs
        internal static Color UiNeutralDarkPurpleOffset = new Color(120, 87, 150);

        internal static Color UiNeutralGold = new Color(164, 101, 4);
    }
}
