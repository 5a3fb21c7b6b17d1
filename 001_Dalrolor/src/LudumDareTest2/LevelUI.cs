/*
 * Draws a row of level buttons along the bottom of the screen and turns a fresh left click on an
 * unlocked button into a Game1.OpenToLevel call. It also keeps the highest completed level and
 * stores it through XNA storage. The constructor starts an asynchronous device selector; when the
 * selector returns, the save container is opened and the stored value is merged in with Math.Max.
 * SetSuccessfulLevel raises the value and writes it through the same device. Storage errors are
 * swallowed, so progress then lasts only in memory.
 */
#region Using Statements
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace LudumDareTest2 {
    /// <summary>
    /// Draws the level selection buttons and stores the player's progress.
    /// </summary>
    class LevelUI {
        const string AppName = "Entanglement";
        const string SaveFile = "Data";
        SpriteFont font;
        Texture2D textureLock;
        Texture2D textureCircle;
        /// <summary>
        /// Highest completed level: levels up to successfulLevel + 1 can be opened, and Draw shows
        /// numbers on the first successfulLevel + 1 buttons.
        /// </summary>
        int successfulLevel = 0;
        int xOffset = 50;
        int yOffset;
        int buttonSize = 24;
        Game1 game;
        bool needToLoad = true;
        StorageDevice device;
        private MouseState previousMouseState;
        private MouseState currentMouseState;

        public LevelUI(SpriteFont font, ContentManager content, int backBufferHeight, Game1 game) {
            this.font = font;
            this.textureLock = content.Load<Texture2D>("Textures\\Lock");
            this.textureCircle = content.Load<Texture2D>("Textures\\Circle");
            // OnSelectorDone runs when the selector closes, possibly long after the constructor
            // returns, so device stays null until then.
            StorageDevice.BeginShowSelector(OnSelectorDone, null);
            this.game = game;
            // Puts the button row flush with the bottom edge of the back buffer.
            yOffset = backBufferHeight - this.buttonSize;
        }

        private void OnSelectorDone(IAsyncResult asyncResult) {
            try {
                this.device = StorageDevice.EndShowSelector(asyncResult);
                // The stored value is read in OnOpenContainerDone.
                if (needToLoad) this.device.BeginOpenContainer(AppName, OnOpenContainerDone, null);
            } catch {
            }

        }

        private void OnOpenContainerDone(IAsyncResult asyncResult) {
            try {
                // FileMode.Open throws when no save exists yet; the empty catch leaves progress as
                // it was, and the container is disposed either way.
                using (StorageContainer container = this.device.EndOpenContainer(asyncResult))
                using (Stream stream = container.OpenFile(SaveFile, FileMode.Open)) {
                    BinaryReader reader = new BinaryReader(stream);
                    // A level completed before the load finished is kept.
                    this.successfulLevel = Math.Max(this.successfulLevel, reader.ReadInt32());
                }
            } catch {
            }

        }

        /// <summary>
        /// FileMode.Create replaces any earlier file with a single Int32.
        /// </summary>
        private void OnSaveContainerDone(IAsyncResult asyncResult) {
            try {
                using (StorageContainer container = this.device.EndOpenContainer(asyncResult))
                using (Stream stream = container.OpenFile(SaveFile, FileMode.Create)) {
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(this.successfulLevel);
                }
            } catch {
            }
        }
        public int SuccessfulLevel {
            get { return this.successfulLevel; }
        }
        public void SetSuccessfulLevel(int successfulLevel) {
            // Progress never goes down: a smaller argument keeps the current value.
            this.successfulLevel = Math.Max(successfulLevel, this.successfulLevel);
            try {
                // Before the selector has supplied a device, this call throws inside the try and
                // nothing is saved.
                this.device.BeginOpenContainer(AppName, OnSaveContainerDone, null);
            } catch {
            }            
        }
        public void Update() {
            // store previous mouse state so we can check whether the mouse was clicked
            this.previousMouseState = this.currentMouseState;
            // store current mouse state so we can check whether mouse was clicked
            this.currentMouseState = Mouse.GetState();
            // Acts only on the frame the button goes down, so holding it does not repeat the
            // click.
            if (this.currentMouseState.LeftButton == ButtonState.Pressed && this.previousMouseState.LeftButton != ButtonState.Pressed) {
                // Clicks are ignored while the game window is not active.
                if (game.IsActive) {
                    int newx = currentMouseState.X - xOffset;
                    int newy = currentMouseState.Y - yOffset;
                    int newLevel = -1;
                    // Example: with xOffset 50 and buttonSize 24, a click at x = 100 gives newx =
                    // 50 and 50 / 24 = 2, so level 3. A click outside the strip leaves newLevel at
                    // -1.
                    if (newx > 0 && newy > 0) {
                        // in button range
                        if (newy < this.buttonSize) {
                            newLevel = (int)(newx / this.buttonSize) + 1;
                        }
                    }
                    // Only levels above successfulLevel + 1 are blocked; a miss (-1) fails the
                    // first test and is still passed to OpenToLevel.
                    if (newLevel > 0 && newLevel > this.successfulLevel + 1) {
                        // cannot open the level we want yet, do nothing
                    } else {
                        game.OpenToLevel(newLevel);
                    }
                }
            }

        }
        public void Draw(SpriteBatch spriteBatch) {

            spriteBatch.Begin();
            Vector2 offsetNumber = new Vector2(6, 2);
            // This first pass draws a circle behind every button; the second pass draws a number
            // or a lock on top.
            for (int bubble = 0; bubble < Game1.NumberOfLevels; bubble++) {
                spriteBatch.Draw(textureCircle, new Rectangle(this.xOffset + (bubble * this.buttonSize), this.yOffset, this.buttonSize, this.buttonSize), Color.White);
            }
            for (int bubble = 0; bubble < Game1.NumberOfLevels; bubble++) {
                int thisBubble = bubble + 1;

                // bubble is zero-based, so this shows numbers for levels 1 through successfulLevel
                // + 1.
                if (bubble <= this.successfulLevel) {
                    // Make it silver so that it stands out:
                    Color numberColor = Color.Silver;
                    // The level currently open is drawn white instead of silver.
                    if (game.GetCurrentLevelForUI() == thisBubble)
                        numberColor = Color.White;
                    int numberOffsetX = 0;
                    // Horizontal nudges for the labels 1 and 10 on top of the fixed (6, 2) offset.
                    if (thisBubble == 1) {
                        numberOffsetX = 2;
                    } else if (thisBubble == 10) {
                        numberOffsetX = -4;
                    }
                    spriteBatch.DrawString(font, thisBubble.ToString(), offsetNumber + new Vector2(this.xOffset + (bubble * this.buttonSize)+ numberOffsetX, this.yOffset), numberColor);
                } else {
                    spriteBatch.Draw(textureLock, new Rectangle(this.xOffset + (bubble * this.buttonSize), this.yOffset, this.buttonSize, this.buttonSize), Color.White);
                }

            }
            spriteBatch.End();
        }

    }
}
