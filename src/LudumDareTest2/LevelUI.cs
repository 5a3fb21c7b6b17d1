/*
 * Draws a row of level buttons along the bottom of the screen and opens a level when one is
 * clicked, allowing every level up to one past the highest completed. That progress number is
 * loaded and saved through the XNA StorageDevice: the constructor starts the device selector, its
 * callback opens the container and reads the value, and SetSuccessfulLevel raises it and writes it
 * back. Storage failures land in empty catch blocks and leave the in-memory value in use.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace LudumDareTest2
{
    class LevelUI
    {
        Game1 game;
        StorageDevice device;

        private SpriteFont font;
        private Texture2D textureLock;
        private Texture2D textureCircle;
        private bool needToLoad = true;
        private int successfulLevel;

        public LevelUI(SpriteFont font, ContentManager content, int backBufferHeight, Game1 game)
        { 
            this.font = font;

            textureLock = content.Load<Texture2D>("Textures\\Lock");
            textureCircle = content.Load<Texture2D>("Textures\\Circle");

            // The selector finishes asynchronously; device stays null until OnSelectorDone runs.
            StorageDevice.BeginShowSelector(this.OnSelectorDone, null);
            this.game = game;

            // Buttons sit in one row whose top is one button height above the bottom of the back
            // buffer.
            yOffset = backBufferHeight - buttonSize;
        }

        private const string AppName = "Entanglement";
        private const string SaveFile = "Data";

        private int xOffset = 50;
        private int buttonSize = 24;

        void OnSelectorDone(IAsyncResult asyncResult)
        {
            try
            {
                device = StorageDevice.EndShowSelector(asyncResult);
                if (needToLoad)
                {
                    device.BeginOpenContainer(LevelUI.AppName, OnOpenContainerDone, null);
                }
            }
            catch (Exception)
            {

            }
        }
        void OnOpenContainerDone(IAsyncResult asyncResult)
        {
            try
            {
                // A missing or unreadable save ends up in the empty catch, and progress keeps its
                // value. The container is disposed either way, so later saves can open it.
                using (StorageContainer container = device.EndOpenContainer(asyncResult))
                using (Stream stream = container.OpenFile(LevelUI.SaveFile, FileMode.Open))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    // A level completed before the load finished is kept.
                    this.successfulLevel = Math.Max(this.successfulLevel, reader.ReadInt32());
                }
            }
            catch (Exception)
            {

            }
        }

        void OnSaveContainerDone(IAsyncResult asyncResult)
        {
            try
            {
                using (StorageContainer container = device.EndOpenContainer(asyncResult))
                using (Stream stream = container.OpenFile(LevelUI.SaveFile, FileMode.Create))
                {
                    BinaryWriter writer = new BinaryWriter(stream);
                    // Writes the value as a four-byte int, the same form OnOpenContainerDone reads
                    // back.
                    writer.Write(this.successfulLevel);
                }
            }
            catch (Exception)
            {

            }
        }

        public int SuccessfulLevel { get { return this.successfulLevel; } }
        public void SetSuccessfulLevel(int successfulLevel)
        {
            // Progress never goes down, so replaying an earlier level keeps later levels open.
            this.successfulLevel = Math.Max(successfulLevel, this.successfulLevel);

            try
            {
                // Before a device has been chosen this call throws and the save is skipped, while
                // the raised value stays in memory.
                device.BeginOpenContainer(LevelUI.AppName, OnSaveContainerDone, null);
            }
            catch (Exception ex)
            {

            }
        }

        private  int yOffset = 0;
     
        public void Update()
        {
            // Comparing with the previous state means a held button opens a level once, on the
            // frame it goes down; clicks while the window is inactive are ignored.
            this.previousMouseState = this.currentMouseState;
            this.currentMouseState = Mouse.GetState();
            if (currentMouseState.LeftButton == ButtonState.Pressed && previousMouseState.LeftButton != ButtonState.Pressed && this.game.IsActive)
            {
                int x = currentMouseState.X - xOffset;
                int y = currentMouseState.Y - yOffset;

                int level = -1;
                if (x > 0 && y > 0)
                {
                    if (y < buttonSize)
                    {
                        // With xOffset 50 and buttonSize 24, a click at X 110 gives x 60 and level
                        // 60/24 + 1 = 3.
                        level = (x / buttonSize) + 1;
                    }
                }

                // Locked levels are ignored: with successfulLevel 2 only levels 1 to 3 open.
                // Clicks outside the row keep level -1 and still reach OpenToLevel.
                if (level > 0 && level > this.successfulLevel + 1)
                    return;

                this.game.OpenToLevel(level);

            }
        }

        private MouseState previousMouseState;
        private MouseState currentMouseState;

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            Vector2 baseText = new Vector2(6, 2);

            for (int i = 0; i < Game1.NumberOfLevels; i++)
            {
                spriteBatch.Draw(textureCircle, new Rectangle(xOffset + (i * (buttonSize)), yOffset, buttonSize, buttonSize), Color.White);
            }

            for (int i = 0; i < Game1.NumberOfLevels; i++)
            {
                int levelText = i + 1;
                // The same unlock rule as Update: index i is drawn with its number while i <=
                // successfulLevel, otherwise with a lock.
                if (i <= successfulLevel)
                {
                    Color color = Color.Silver;
                    if (this.game.GetCurrentLevelForUI() == levelText)
                    {
                        color = Color.White;
                    }
                    // Labels start at the base offset (6, 2) inside the button; label 1 moves 2 px
                    // right and label 10 moves 4 px left.
                    int offset = 0;
                    if (levelText == 1)
                        offset = 2;
                    if (levelText == 10)
                        offset = -4;
                    spriteBatch.DrawString(font, levelText.ToString(), baseText+ new Vector2(xOffset + i * buttonSize + offset, yOffset), color);
                }
                else
                {
                    spriteBatch.Draw(textureLock, new Rectangle(xOffset + i * buttonSize, yOffset, buttonSize, buttonSize), Color.White);
                }
            }
            spriteBatch.End();
        }
    }
}
