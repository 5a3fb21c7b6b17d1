/*
 * Runs a level-based puzzle game on XNA. A screen state machine moves from Title through Opening,
 * InGame and Closing, then loops back to Opening for the next level until all levels are done.
 * Each frame Update advances that state, then calls the game systems in a fixed order. Draw
 * renders the scene to an off-screen target and shows it plainly, through a noise-driven dissolve
 * effect, or not at all, depending on the state. A looping chord sequence plays as background
 * music, and static caches map hashed asset names to textures and sounds for other code to look
 * up.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Utility;
using LudumDareTest2.Systems;
using Dalrolor.Core.Components;
using Dalrolor.World;

namespace LudumDareTest2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Seconds between chords; with 22 chords in the sequence, the music loops every 44
        /// seconds.
        /// </summary>
        private const float TimeBetweenChords = 2.0f;

        /// <summary>
        /// None lasts only until the first Update, which switches it to Title.
        /// </summary>
        private enum ScreenState
        {
            None, Title, Opening, InGame, Closing
        }

        /// <summary>
        /// Opening and Closing both use this duration; TitleFadeTime controls how long the level
        /// title stays in the centre after play starts.
        /// </summary>
        private const float TotalTransitionTime = 3.0f;
        private const float TitleFadeTime = 2.0f;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        private LevelUI levelUI;

        /// <summary>
        /// Static, so shared by all Game1 instances. Keys are Extensions.DalrolorId of the asset
        /// name given to AddTexture or AddSound.
        /// </summary>
        private static Dictionary<int, Texture2D> textureCache = new Dictionary<int, Texture2D>();
        private static Dictionary<int, SoundEffect> soundEffectCache = new Dictionary<int, SoundEffect>();

        private MusicManager musicManager;
        private LevelLoader levelLoader = null;
        /// <summary>
        /// When currentLevel goes past this, TriggerOpeningAnimationAndLoadLevel shows the winning
        /// message and returns to Title instead of loading.
        /// </summary>
        public static int NumberOfLevels = 10;
        private RenderTarget2D renderTarget = null;
        private RenderSystem renderSystem;
        private CollisionSystem collisionSystem;
        private InputSystem inputSystem;
        private MouseInputSystem mouseInputSystem;
        private SoundSystem soundSystem;
        private AnimationSystem animationSystem;
        private ExpirySystem expirySystem;
        private SpawnerSystem spawnerSystem;
        private WinningSystem winningSystem;
        private EntanglementSystem entanglementSystem;
        private ScriptsSystem scriptsSystem;
        private LaserSystem laserSystem;
        private Camera camera = null;

        /// <summary>
        /// Filled in the static constructor; each value is three note letters passed to
        /// musicManager.PlayChord.
        /// </summary>
        private static Dictionary<string, string> chordToNotes = new Dictionary<string, string>();

        /// <summary>
        /// Every name here has to be a key in chordToNotes, or UpdateMusic throws
        /// KeyNotFoundException when it reaches that name.
        /// </summary>
        string[] chordSequence = new String[]{
            "Am", "F", "Em", "Em",
            "Am", "F", "Em", "Em",
            "Am", "F", "Em", "Em",
            "F", "F", "Am", "C",
            "Dm", "F", "Am", "C", "Dm", "F" };

        /// <summary>
        /// Starting at TimeBetweenChords delays the first chord by two seconds.
        /// </summary>
        private float currentTime = TimeBetweenChords;
        private int chordSequenceIndex = 0;
        private Random random = new Random();

        /// <summary>
        /// Kept from the previous frame so IsKeyPress can detect the frame a key goes down.
        /// </summary>
        private KeyboardState previousKeyboardState;

        private KeyboardState currentKeyboardState;
        private Texture2D perlin;
        private Effect dissolveEffect;

        /// <summary>
        /// Counts down from TotalTransitionTime during Opening and Closing, and Draw turns it into
        /// the dissolve progress.
        /// </summary>
        private float transitionTimeLeft = 0.0f;

        private int currentLevel = 1;
        /// <summary>
        /// Randomized at the start of each transition and passed to the dissolve effect as
        /// PerlinOffset and PerlinSeed, so each transition breaks up differently.
        /// </summary>
        private Vector4 perlinCenter;
        private float perlinSeed;

        /// <summary>
        /// Set to TitleFadeTime on entering InGame and reduced every InGame frame; Draw uses it to
        /// fade the centred title out and the corner title in.
        /// </summary>
        private float showTitleCountDown = 0.0f;
        private ScreenState screenState = ScreenState.None;
        /// <summary>
        /// Set once play goes past the last level, and then stays set.
        /// </summary>
        private bool showWinningMessage;

        /// <summary>
        /// Entities owned by this id are freed when a Closing transition ends; UIObjectOwner is the
        /// next id.
        /// </summary>
        public static int LevelObjectOwner = Universe.TopLevelGroupUniqueIdBase;
        public static int UIObjectOwner = Universe.TopLevelGroupUniqueIdBase + 1;

        static Game1()
        {
            chordToNotes["Am"] = "ACE";
            chordToNotes["F"] = "FAC";
            chordToNotes["Em"] = "EGB";
            chordToNotes["C"] = "CEG";
            chordToNotes["Dm"] = "DFA";
        }

        public Game1()
        {
            IsMouseVisible = true;
            graphics = new GraphicsDeviceManager(this);
            
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 480;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The render target matches the back buffer size, so the scene drawn into it can be
            // copied 1:1 at Vector2.Zero.
            renderTarget =
               new RenderTarget2D(GraphicsDevice, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);

            base.Initialize();
        }

        public static Texture2D GetTextureForId(int id)
        {
            // The dictionary indexer throws KeyNotFoundException for an id never registered
            // through AddTexture.
            return textureCache[id];
        }

        private void AddTexture(String name, Texture2D texture)
        {
            // A second texture under the same name replaces the first.
            textureCache[Extensions.DalrolorId(name)] = texture;
        }

        public static SoundEffect GetSoundEffectForId(int id)
        {
            return soundEffectCache[id];
        }

        private void AddSound(String name, SoundEffect soundEffect)
        {
            soundEffectCache[Extensions.DalrolorId(name)] = soundEffect;
        }


        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            perlin = Content.Load<Texture2D>("Textures\\Perlin");
            dissolveEffect = Content.Load<Effect>("Effects\\Dissolve");
            // The noise texture is bound once here; each transition changes only the offset, seed
            // and progression.
            dissolveEffect.Parameters["DissolveNoise"].SetValue(perlin);

            musicManager = new MusicManager(Content);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = Content.Load<SpriteFont>("MainFont");

            levelUI = new LevelUI(spriteFont, Content, GraphicsDevice.PresentationParameters.BackBufferHeight, this);

            AddTexture("Brick", Content.Load<Texture2D>("Textures\\Brick"));
            AddTexture("Triangle", Content.Load<Texture2D>("Textures\\Triangle"));
            AddTexture("LaserSource", Content.Load<Texture2D>("Textures\\LaserSource"));
            AddTexture("LaserReceptor", Content.Load<Texture2D>("Textures\\LaserReceptor"));
            AddTexture("LaserFilter", Content.Load<Texture2D>("Textures\\LaserFilter"));

            // The camera must exist before PrepareSystems, which passes it to several systems.
            PrepareEntityTemplates();
            PrepareCamera();

            var entityManager = new EntityManager();
            entityManager.Scripts.RegisterScript(Extensions.DalrolorId("SpeedToVolume"), new LudumDareTest2.Scripts.SpeedToVolume());
            var universe = new Universe(null, Services, Content, null, null, null, 0, 0, 0);
            PrepareSystems();

            // Created after PrepareSystems because it needs the laser and entanglement systems
            // built there.
            levelLoader = new LevelLoader(laserSystem, entanglementSystem);
        }

        public void OpenToLevel(int levelNumber)
        {
            // -1 means continue from the level after the last one completed; for example
            // SuccessfulLevel 3 opens level 4. This only takes effect on the Title screen.
            if (levelNumber == -1)
            {
                if (screenState == ScreenState.Title)
                {
                    currentLevel = levelUI.SuccessfulLevel + 1;
                    TriggerOpeningAnimationAndLoadLevel();
                }
            }
            else
            {
                currentLevel = levelNumber;

                // In game, the level is not loaded directly: the Closing branch of
                // UpdateScreenState frees the current level and then loads currentLevel. During
                // Opening or Closing only currentLevel changes, and a running Closing transition
                // then loads it when it ends.
                if (screenState == ScreenState.InGame)
                {
                    TriggerClosingAnimation();
                }
                else if (screenState == ScreenState.Title)
                {
                    TriggerOpeningAnimationAndLoadLevel();
                }
            }
        }

        private void PrepareEntityTemplates()
        {
            CreateTemplates.Create();
        }

        private void PrepareCamera()
        {
            // Looks at the origin from the +Z side.
            camera = new Camera("TheCamera", 800, 600);
            camera.LookAt = new Vector3(0.0f, 0.0f, 0.0f);
            camera.DirectionToViewer = new Vector3(0.0f, 0.0f, 1.0f);
            camera.Update();
        }

        private void PrepareSystems()
        {
            // The manager is only local, but the fields keep each system so Update and Draw can
            // call them directly in their own order.
            var systemManager = new SystemManager();
            renderSystem = new RenderSystem(camera);
            systemManager.AddSystem(renderSystem);

            collisionSystem = new CollisionSystem();
            systemManager.AddSystem(collisionSystem);

            inputSystem = new InputSystem(collisionSystem, camera, this);
            systemManager.AddSystem(inputSystem);

            mouseInputSystem = new MouseInputSystem(collisionSystem, camera, this);
            systemManager.AddSystem(mouseInputSystem);

            soundSystem = new SoundSystem();
            systemManager.AddSystem(soundSystem);

            expirySystem = new ExpirySystem();
            systemManager.AddSystem(expirySystem);

            animationSystem = new AnimationSystem();
            systemManager.AddSystem(animationSystem);

            spawnerSystem = new SpawnerSystem();
            systemManager.AddSystem(spawnerSystem);

            winningSystem = new WinningSystem(Content);
            systemManager.AddSystem(winningSystem);

            entanglementSystem = new EntanglementSystem(camera, Content, this);
            systemManager.AddSystem(entanglementSystem);

            scriptsSystem = new LudumDareTest2.Systems.ScriptsSystem();
            systemManager.AddSystem(scriptsSystem);

            laserSystem = new LaserSystem(camera, this);
            systemManager.AddSystem(laserSystem);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The screen state advances first, so a level loaded by a finished transition is
            // already in place when the systems run this frame.
            UpdateScreenState((float)gameTime.ElapsedGameTime.TotalSeconds);
            camera.Update();
            levelUI.Update();

            currentKeyboardState = Keyboard.GetState();

            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                this.Exit();
            }

            // The systems' Update calls all run first, and then each system's ProcessEntities;
            // renderSystem processes last.
            base.Update(gameTime);

            inputSystem.Update(gameTime);
            mouseInputSystem.Update(gameTime);
            expirySystem.Update(gameTime);
            animationSystem.Update(gameTime);
            // Only scripts flagged InvokeOnUpdate run in this pass.
            scriptsSystem.Update(gameTime, Dalrolor.Core.ScriptFlags.InvokeOnUpdate);
            spawnerSystem.Update(gameTime);
            winningSystem.Update(gameTime);

            scriptsSystem.ProcessEntities();
            inputSystem.ProcessEntities();
            mouseInputSystem.ProcessEntities();
            soundSystem.ProcessEntities();
            spawnerSystem.ProcessEntities();
            laserSystem.ProcessEntities();
            animationSystem.ProcessEntities();
            entanglementSystem.ProcessEntities();
            winningSystem.ProcessEntities();
            expirySystem.ProcessEntities();
            renderSystem.ProcessEntities();

            UpdateMusic((float)gameTime.ElapsedGameTime.TotalSeconds);
            // Saved at the end so that IsKeyPress next frame compares against this frame's keys.
            previousKeyboardState = currentKeyboardState;
        }

        private void UpdateMusic(float timeElapsed)
        {
            // Whatever time overshoots zero carries over: at -0.1 adding 2.0 gives 1.9, so chord
            // timing does not drift. At most one chord plays per frame, even after a long frame.
            currentTime -= timeElapsed;

            if (currentTime <= 0)
            {
                String currentChord = chordToNotes[chordSequence[chordSequenceIndex]];
                musicManager.PlayChord(currentChord);

                currentTime += TimeBetweenChords;
                chordSequenceIndex++;
                // Wraps from the last chord (index 21) back to 0.
                chordSequenceIndex %= chordSequence.Length;
            }
        }

        private bool IsKeyPress(Keys key)
        {
            // True only on the first frame the key is held.
            return currentKeyboardState.IsKeyDown(key) && !previousKeyboardState.IsKeyDown(key);
        }

        private void UpdateScreenState(float timeElapsed)
        {
            if (screenState == ScreenState.None)
            {
                screenState = ScreenState.Title;
            }
            else if (screenState == ScreenState.Title)
            {
                //do nothing, the Opening state be triggered by an user event
            }
            else if (screenState == ScreenState.Opening)
            {
                transitionTimeLeft -= timeElapsed;

                if (transitionTimeLeft <= 0)
                {
                    // Entering play restarts the title fade, so the centred level name lingers for
                    // TitleFadeTime seconds.
                    screenState = ScreenState.InGame;
                    showTitleCountDown = TitleFadeTime;
                }
            }
            else if (screenState == ScreenState.InGame)
            {
                showTitleCountDown -= timeElapsed;

                // Checked every InGame frame, but TriggerClosingAnimation leaves InGame at once,
                // so one win records the level and advances currentLevel only once.
                if (winningSystem.Won)
                {
                    levelUI.SetSuccessfulLevel(levelLoader.LevelNumber);
                    TriggerClosingAnimation();
                    // Incremented after closing starts, so the end of Closing loads the next
                    // level.
                    ++currentLevel;                    
                }
            }
            else if (screenState == ScreenState.Closing)
            {
                transitionTimeLeft -= timeElapsed;

                if (transitionTimeLeft <= 0)
                {
                    // Frees only entities owned directly by the level owner, then loads
                    // currentLevel, which may be the next level or one chosen through OpenToLevel.
                    var entityIds = new List<int>();
                    EntityManager.Main.EnumerateEntitiesOwnedBy(LevelObjectOwner, entityIds, EntityEnumeration.Shallow);
                    EntityManager.Main.Free(entityIds, EntityFreeOptions.Shallow);

                    TriggerOpeningAnimationAndLoadLevel();
                }
            }
        }

        private void TriggerClosingAnimation()
        {
            screenState = ScreenState.Closing;
            // New random noise offset and seed for this transition, with the timer reset to its
            // full length.
            perlinCenter = new Vector4((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble() );
            perlinSeed = (float)random.NextDouble();
            transitionTimeLeft = TotalTransitionTime;

            Content.Load<SoundEffect>("Audio\\Crackle").Play();
        }

        private void TriggerOpeningAnimationAndLoadLevel()
        {
            // After winning level 10, currentLevel is 11 and exceeds NumberOfLevels, so this
            // branch is skipped and the Title screen shows the winning message.
            if (currentLevel <= NumberOfLevels)
            {
                // The level is loaded before Opening starts, so the render target already shows it
                // while it dissolves in.
                levelLoader.Load(currentLevel);
                screenState = ScreenState.Opening;
                transitionTimeLeft = TotalTransitionTime ;
                perlinCenter = new Vector4((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble());
                perlinSeed = (float)random.NextDouble();

                Content.Load<SoundEffect>("Audio\\Crackle").Play();
            }
            else
            {
                showWinningMessage = true;
                screenState = ScreenState.Title;
            }
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The scene is rendered off-screen every frame in every state; only the InGame and
            // transition branches show it.
            GraphicsDevice.SetRenderTarget(renderTarget);
            GraphicsDevice.Clear(Color.Black);
            renderSystem.Draw(spriteBatch);
            laserSystem.Draw();
            entanglementSystem.Draw();

            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(new Color(20, 40, 40));

            if (screenState == ScreenState.InGame)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);
                spriteBatch.End();

                // Goes from 1 down to 0 over TitleFadeTime; with 0.5 s left it is 0.25, giving a
                // faint centred title and a mostly visible corner title.
                var titleFade = MathHelper.Clamp(showTitleCountDown / TitleFadeTime, 0, 1.0f);

                if (showTitleCountDown > 0.0f)
                {
                    DrawTitle(Color.Lerp(Color.Transparent, Color.Silver, titleFade));
                }

                // The corner title sits 24 pixels above the bottom edge and is right-aligned with
                // a 20-pixel margin.
                int titleHeight = GraphicsDevice.PresentationParameters.BackBufferHeight - 24;
                float titleWidth = GraphicsDevice.PresentationParameters.BackBufferWidth - spriteFont.MeasureString(levelLoader.LevelName).X - 20;

                DrawTitle(Color.Lerp(Color.Transparent, Color.WhiteSmoke, 1.0f - titleFade), new Vector2(titleWidth, titleHeight));

            }
            else if (screenState == ScreenState.Opening || screenState == ScreenState.Closing)
            {
                GraphicsDevice.SamplerStates[1] = SamplerState.LinearWrap;
                dissolveEffect.Parameters["PerlinOffset"].SetValue(perlinCenter);
                dissolveEffect.Parameters["PerlinSeed"].SetValue(perlinSeed);

                // Closing gives 1 falling to 0, and Opening reverses that to 0 rising to 1; for
                // example, Opening with 1 s left of 3 gives 0.667.
                float p = transitionTimeLeft / TotalTransitionTime;
                if (screenState == ScreenState.Opening) {
                    p = 1.0f - p;
                }

                dissolveEffect.Parameters["Progression"].SetValue(p);


                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, dissolveEffect);
                spriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);
                spriteBatch.End();

                // During Opening the title is fully opaque; in InGame it then fades from the
                // centre.
                if (screenState == ScreenState.Opening)
                {
                    DrawTitle(Color.Silver);
                }
            }
            else if (screenState == ScreenState.Title)
            {
                spriteBatch.Begin();

                spriteBatch.DrawString(spriteFont, "Quantum Entanglement", new Vector2(100, 120), Color.WhiteSmoke);
                spriteBatch.DrawString(spriteFont, "Once two particles have become entangled, they continue", new Vector2(50, 170), Color.Silver);
                spriteBatch.DrawString(spriteFont, "to share state no matter how far apart they become.", new Vector2(50, 200), Color.Silver);
                spriteBatch.DrawString(spriteFont, "This is their story.", new Vector2(50, 230), Color.Silver);
                if (showWinningMessage)
                {
                    spriteBatch.DrawString(spriteFont, "And it was mastered.", new Vector2(100, 260), Color.LightYellow);
                }

                // The logo is tinted with half-value colour, so it is drawn dimmed.
                spriteBatch.Draw(Content.Load<Texture2D>("Textures\\Logo"), new Vector2(514, 354), new Color(128, 128,128,128));

                spriteBatch.End();
            }


            // The level UI draws in every state, after the screen content, so it sits on top.
            levelUI.Draw(spriteBatch);

            base.Draw(gameTime);
        }

        public int GetCurrentLevelForUI()
        {
            // Outside play this returns -1, the same value OpenToLevel treats as "continue".
            if (screenState == ScreenState.InGame)
            {
                return currentLevel;
            }

            return -1;
        }

        /// <summary>
        /// By default the title is centred horizontally and placed one third of the way down: an
        /// 800x480 buffer and a 200x30 title give x 300 and y about 149.9. A position overrides
        /// both.
        /// </summary>
        private void DrawTitle(Color color, Vector2? position = null)
        {
            var titleSize = spriteFont.MeasureString(levelLoader.LevelName);
            float titleXPos = (GraphicsDevice.PresentationParameters.BackBufferWidth - titleSize.X)*0.5f;
            float titleYPos = (GraphicsDevice.PresentationParameters.BackBufferHeight - titleSize.Y) * 0.333f;

            if (position.HasValue)
            {
                titleXPos = position.Value.X;
                titleYPos = position.Value.Y;
            }

            spriteBatch.Begin();
            // A black copy offset by one pixel and using the text's alpha acts as a drop shadow,
            // so it fades along with the title.
            spriteBatch.DrawString(spriteFont, levelLoader.LevelName, new Vector2(titleXPos + 1, titleYPos + 1), new Color(0, 0, 0, (int)color.A));
            spriteBatch.DrawString(spriteFont, levelLoader.LevelName, new Vector2(titleXPos, titleYPos), color);
            spriteBatch.End();
        }
    }
}
