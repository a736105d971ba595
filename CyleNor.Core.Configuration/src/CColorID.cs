namespace CyleNor.Core.Configuration
{
    /// <summary>
    /// Identifiers of the configured colors (see CConfiguredColors, which takes the names of these
    /// constants as the descriptions of the colors). Each value is unique.
    /// </summary>
    public static class CColorID
    {
        public const int COLOR_IMAGEANALYZER_BACKGROUND = 74;
        public const int COLOR_IMAGEANALYZER_TEXT = 76;
        public const int COLOR_IMAGEANALYZER_LINE = 77;

        // viewfinder marks and the foot line of snapshots
        public const int RefBackground = 91;
        public const int Reference = 92;
        public const int Mark = 93;

        // main window: headline, side bars, status bars
        public const int HeadlinePanelLeft = 12;
        public const int HeadlinePanelRight = 11;
        public const int HeadlineFont = 14;
        public const int MainOperationBar = 10;
        public const int BtnMenu = 84;
        public const int BtnDistance = 90;
        public const int BtnTarget = 70;
        public const int OperationPanel = 2;
        public const int Background = 1;
        public const int BackgroundDark = 71;
        public const int EnvStatusBar = 21;
        public const int FRAMEWORK_STATUS_BAR_BACKGROUND_COLOR = 20;

        // plots: background, highlighted and normal foreground
        public const int OutputBackground = 60;
        public const int ForeHighlight = 61;
        public const int Fore = 62;

        // menu levels: MenuBackground0 + level
        public const int MenuBackground0 = 51;

        // viewfinder: crosshair in the crosshair-offset mode, joystick circle
        public const int SightRed = 68;
        public const int JoystickCircle = 63;

        // popups, their button bars and keyboards
        public const int POPUP_COLOR = 65;
        public const int POPUP_POSITION = 30;
        public const int POPUP_LINE_COLOR_1 = 31;
        public const int POPUP_LINE_COLOR_2 = 32;
        public const int PopupBackground = 33;
        public const int PopupBarButtonBackground = 40;
        public const int PopupBarButtonText = 50;
        public const int DeactivatedStyle = 85;
        public const int KeyboardButtonNormal = 3;

        // item explorers and items
        public const int Selection_Background = 100;
        public const int Selection_Active = 101;
        public const int SELECTED = 82;
        public const int NORMAL = 75;

        // startup setup panels
        public const int DayBackground = 130;
        public const int FontInfo = 41;
    }
}
