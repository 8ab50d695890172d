// Stand-in for the DebugTerminal in-game terminal library, which no registry serves. It has only
// the members Simulation calls. The key given to CheckOpen opens and shuts a panel; a line typed
// there is evaluated as C# by Microsoft.CodeAnalysis.CSharp.Scripting with the game as globals,
// so the game's public methods (Start, Save, Load) can be called by name.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DebugTerminal
{
    public static class Terminal
    {
        static Game game;
        static SpriteBatch spriteBatch;
        static SpriteFont font;
        static GraphicsDevice graphicsDevice;
        static Texture2D pixel;
        static TerminalSkin skin;
        static ScriptOptions options;

        static bool open, keyWasDown;
        static Keys openKey;
        static readonly StringBuilder input = new StringBuilder();
        static readonly List<KeyValuePair<string, Color>> history = new List<KeyValuePair<string, Color>>();

        public static void Init(Game game, SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice graphicsDevice)
        {
            Terminal.game = game;
            Terminal.spriteBatch = spriteBatch;
            Terminal.font = font;
            Terminal.graphicsDevice = graphicsDevice;
            pixel = new Texture2D(graphicsDevice, 1, 1);
            pixel.SetData(new[] { Color.White });
            options = ScriptOptions.Default
                .AddReferences(typeof(Game).Assembly, game.GetType().Assembly)
                .AddImports("System", "System.Collections.Generic");
            game.Window.TextInput += OnTextInput;
        }

        public static void SetSkin(TerminalSkin terminalSkin)
        {
            skin = terminalSkin;
        }

        /// <summary>
        /// The key going down toggles the terminal. Returns true while it is open.
        /// </summary>
        public static bool CheckOpen(Keys key, KeyboardState state)
        {
            openKey = key;
            bool down = state.IsKeyDown(key);
            if (down && !keyWasDown)
            {
                open = !open;
                input.Clear();
            }
            keyWasDown = down;
            return open;
        }

        static void OnTextInput(object sender, TextInputEventArgs e)
        {
            if (!open || e.Key == openKey)
                return;
            if (e.Key == Keys.Enter)
                Run(input.ToString());
            else if (e.Key == Keys.Back)
            {
                if (input.Length > 0)
                    input.Length--;
            }
            else if (!char.IsControl(e.Character))
                input.Append(e.Character);
        }

        static void Run(string line)
        {
            input.Clear();
            if (line.Trim().Length == 0)
                return;
            AddHistory("> " + line, skin.CallColor);
            try
            {
                object result = CSharpScript.EvaluateAsync(line, options, game, game.GetType()).GetAwaiter().GetResult();
                if (result == null)
                    AddHistory("Done", skin.SuccessColor);
                else
                    AddHistory(result.ToString(), skin.DataColor);
            }
            catch (Exception ex)
            {
                AddHistory(ex.Message, skin.ErrorColor);
            }
        }

        static void AddHistory(string text, Color color)
        {
            foreach (string part in text.Split('\n'))
                history.Add(new KeyValuePair<string, Color>(part.TrimEnd('\r'), color));
        }

        /// <summary>
        /// Draws the panel over the top half of the screen while the terminal is open.
        /// </summary>
        public static void CheckDraw(bool showInformation)
        {
            if (!open)
                return;
            int width = graphicsDevice.Viewport.Width;
            int lineHeight = font.LineSpacing;
            int height = graphicsDevice.Viewport.Height / 2;
            int lines = height / lineHeight - 2;

            spriteBatch.Begin();
            spriteBatch.Draw(pixel, new Rectangle(0, 0, width, height), skin.HistoryColors[skin.BackgroundIndex]);
            spriteBatch.Draw(pixel, new Rectangle(0, 0, width, lineHeight), skin.FrameColor);
            spriteBatch.DrawString(font, "Terminal", Vector2.Zero, skin.CallColor);
            int first = Math.Max(0, history.Count - lines);
            for (int i = first; i < history.Count; i++)
                spriteBatch.DrawString(font, history[i].Key, new Vector2(4, lineHeight * (1 + i - first)), history[i].Value);
            spriteBatch.Draw(pixel, new Rectangle(0, height - lineHeight, width, lineHeight), skin.InputBackgroundColor);
            spriteBatch.DrawString(font, "> " + input + "_", new Vector2(4, height - lineHeight), skin.PromptColor);
            spriteBatch.End();
        }
    }
}
