// Stand-in for the DebugTerminal library's skin (no registry serves the library): it holds the
// colours that Terminal draws with, in the order Simulation.LoadContent passes them.
using Microsoft.Xna.Framework;

namespace DebugTerminal
{
    public class TerminalSkin
    {
        public Color FrameColor { get; }
        public Color CallColor { get; }
        public Color[] HistoryColors { get; }
        public int BackgroundIndex { get; }
        public Color PromptColor { get; }
        public Color SuccessColor { get; }
        public Color ErrorColor { get; }
        public Color DataColor { get; }
        public Color InputBackgroundColor { get; }

        /// <summary>
        /// backgroundIndex picks the panel's background from historyColors. warningColor,
        /// inputColor, cursorColor and selectionColor are taken and not drawn.
        /// </summary>
        public TerminalSkin(Color frameColor, Color callColor, Color[] historyColors, int backgroundIndex,
            Color promptColor, Color successColor, Color errorColor, Color dataColor, Color warningColor,
            Color inputColor, Color cursorColor, Color inputBackgroundColor, Color selectionColor)
        {
            FrameColor = frameColor;
            CallColor = callColor;
            HistoryColors = historyColors;
            BackgroundIndex = backgroundIndex;
            PromptColor = promptColor;
            SuccessColor = successColor;
            ErrorColor = errorColor;
            DataColor = dataColor;
            InputBackgroundColor = inputBackgroundColor;
        }
    }
}
