/*
 * Runs the whole game loop: a screen state machine goes None, then Title, then Opening, InGame and
 * Closing, and Closing leads back to Opening for the next level. LoadContent fills two static
 * asset caches keyed by DalrolorId, builds the camera and the entity systems, and then creates the
 * LevelLoader from two of those systems. Each Update advances the screen state, runs the systems
 * in a fixed order and plays one chord from a looping sequence when its timer runs out. Draw
 * renders the world into an offscreen target. That target is shown as is while playing, or through
 * a dissolve shader while a level opens or closes.
 */
using Dalrolor;
using Dalrolor.World;
using LudumDareTest2.Systems;
using LudumDareTest2.Scripts;

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Dalrolor.Core;
using Dalrolor.Core.Components;


namespace LudumDareTest2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Fields
        /// <summary>
        /// None exists only until the first Update, which moves it to Title. Opening and Closing
        /// are timed dissolves, and InGame lasts until the WinningSystem reports a win.
        /// </summary>
        private enum ScreenState {
            None,
            Title,
            Opening,
            InGame,
            Closing
        }

        /// <summary>
        /// Lengths in seconds
        /// </summary>
        private const float TimeBetweenChords = 2;
        /// <summary>
        /// Both the opening and the closing dissolve use this duration. Draw divides
        /// transitionTimeLeft by it to get the shader's progress from 0 to 1.
        /// </summary>
        private const float TotalTransitionTime = 3;
        /// <summary>
        /// When a level becomes InGame, the centred level name fades out over this many seconds.
        /// Over the same time, the corner label fades in.
        /// </summary>
        private const float TitleFadeTime = 2;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        LevelUI levelUI;

        /// <summary>
        /// Both caches are static and keyed by the DalrolorId of the asset name, so an id lookup
        /// throws if that name was never added in LoadContent.
        /// </summary>
        private static Dictionary<int, Texture2D> textureCache = new Dictionary<int, Texture2D>();
        private static Dictionary<int, SoundEffect> soundEffectCache = new Dictionary<int, SoundEffect>();
        
        MusicManager musicManager;
        
        // The level loader will find asset files, read them and create their entities.
        private LevelLoader levelLoader;
        /// <summary>
        /// A level is loaded only while currentLevel is at most this value. A higher number sends
        /// the game back to Title with the winning message.
        /// </summary>
        public static int NumberOfLevels = 10;
        
        #region Systems
        RenderSystem renderSystem;
        CollisionSystem collisionSystem;
        InputSystem inputSystem;
        MouseInputSystem mouseInputSystem;
        SoundSystem soundSystem;
        AnimationSystem animationSystem;
        ExpirySystem expirySystem;
        SpawnerSystem spawnerSystem;
        WinningSystem winningSystem;
        EntanglementSystem entanglementSystem;
        ScriptsSystem scriptsSystem;
        LaserSystem laserSystem;
        #endregion
        Camera camera;
        SpriteFont spriteFont;
        /// <summary>
        /// Sized to the back buffer in Initialize, so drawing it at Vector2.Zero covers the screen
        /// one to one.
        /// </summary>
        RenderTarget2D renderTarget;


        /// <summary>
        /// Starting at a full interval means the first chord plays after TimeBetweenChords seconds,
        /// not on the first frame.
        /// </summary>
        private float currentTime = TimeBetweenChords;
        private int chordSequenceIndex = 0;
        /// <summary>
        /// Holds 22 chord names that loop every 44 seconds at one chord per TimeBetweenChords. Each
        /// name must be a key in chordToNotes, or UpdateMusic throws.
        /// </summary>
        private string[] chordSequence = new string[]
		{
		    "Am",
            "F",
            "Em",
            "Em",
            "Am",
            "F",
            "Em",
            "Em",
            "Am",
            "F",
            "Em",
            "Em",
            "F",
            "F",
            "Am",
            "C",
            "Dm",
            "F",
            "Am",
            "C",
            "Dm",
            "F"
		};

        /// <summary>
        /// Maps a chord name to the note letters handed to MusicManager.PlayChord. It is filled
        /// once in the static constructor.
        /// </summary>
        static Dictionary<string, string> chordToNotes = new Dictionary<string, string>();
        private Random random = new Random();

        /// <summary>
        /// Together with currentKeyboardState, this lets IsKeyPress tell a new press from a held
        /// key.
        /// </summary>
        private KeyboardState previousKeyboardState;
        private KeyboardState currentKeyboardState;

        #endregion

        #region Screen Transitions
        private Texture2D perlin;
        private Effect dissolveEffect;
        /// <summary>
        /// Counts down from TotalTransitionTime in both Opening and Closing. When it reaches zero
        /// or less, the next state begins.
        /// </summary>
        private float transitionTimeLeft;
        /// <summary>
        /// Freshly randomised at every transition and passed to the dissolve shader as
        /// PerlinOffset.
        /// </summary>
        private Vector4 perlinCenter;
        private float perlinSeed;
        /// <summary>
        /// Reset to TitleFadeTime on entering InGame and reduced every InGame frame. It can go
        /// negative, and Draw clamps the fade it produces.
        /// </summary>
        private float showTitleCountDown;
        #endregion

        ScreenState screenState = ScreenState.None;

        /// <summary>
        /// A one-based level number. It is compared against NumberOfLevels before loading.
        /// </summary>
        int currentLevel = 1;


        #region Property System
        /// <summary>
        /// Entities owned by this id are the ones freed when a level closes.
        /// </summary>
        public static int LevelObjectOwner = 0x40000000;
        public static int UIObjectOwner = 0x40000001;
        #endregion

        #region Construction
        static Game1()
        {
            // Chord to notes map:
            chordToNotes["Am"] = "ACE";
            chordToNotes["F"] = "FAC";
            chordToNotes["Em"] = "EGB";
            chordToNotes["C"] = "CEG";
            chordToNotes["Dm"] = "DFA";
        }

        public Game1()
        {
            this.IsMouseVisible = true;
            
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
            // Uses the presentation parameters' back-buffer size, so the world image matches the
            // screen it is composited onto.
            renderTarget = new RenderTarget2D(GraphicsDevice, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);
            base.Initialize();
        }

        public static Texture2D GetTextureForId(int it)
        {
            // Throws KeyNotFoundException for an id whose name was never added.
            return textureCache[it];
        }
        private void AddTexture(string name, Texture2D texture)
        {
            // Adding a name a second time replaces the earlier texture under the same id.
            textureCache[name.DalrolorId()] = texture;
        }

        public static SoundEffect GetSoundEffectForId(int it)
        {
            return soundEffectCache[it];
        }

        private void AddSound(string name, SoundEffect soundEffect)
        {
            soundEffectCache[name.DalrolorId()] = soundEffect;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Load perlin, too
            perlin = Content.Load<Texture2D>("Textures\\Perlin");
            dissolveEffect = Content.Load<Effect>("Effects\\Dissolve");
            // The noise texture is bound once here. PerlinOffset, PerlinSeed and Progression are
            // set on every Draw during a transition.
            dissolveEffect.Parameters["DissolveNoise"].SetValue(perlin);
            
            musicManager = new MusicManager(Content);            

            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load the font
            spriteFont = Content.Load<SpriteFont>("MainFont");

            // The back-buffer height is passed to LevelUI as its y padding. LevelUI also gets this
            // game instance.
            var ySliderPadding = GraphicsDevice.PresentationParameters.BackBufferHeight;
            levelUI = new LevelUI(spriteFont, Content, ySliderPadding, this);

            #region Textures
            AddTexture("Brick", Content.Load<Texture2D>("Textures\\Brick"));
            AddTexture("Triangle", Content.Load<Texture2D>("Textures\\Triangle"));
            AddTexture("LaserSource", Content.Load<Texture2D>("Textures\\LaserSource"));
            AddTexture("LaserReceptor", Content.Load<Texture2D>("Textures\\LaserReceptor"));
            AddTexture("LaserFilter", Content.Load<Texture2D>("Textures\\LaserFilter"));
            #endregion Textures
            
            // Templates are created before the systems and the level loader, which come later in
            // this method.
            PrepareEntityTemplates();
            PrepareCamera();

            EntityManager manager = new EntityManager();
            // Registers the SpeedToVolume script under the DalrolorId of its name.
            manager.Scripts.RegisterScript("SpeedToVolume".DalrolorId(), new SpeedToVolume());

            Universe u = new Universe(null, this.Services, this.Content, null, null, null, 0, 0, 0);
            // Must run after PrepareCamera, because several systems take the camera. It must also
            // run before the LevelLoader is built, because that takes laserSystem and
            // entanglementSystem.
            PrepareSystems();

            // Entities are set up, now add the level
            this.levelLoader = new LevelLoader(this.laserSystem, entanglementSystem);
        }

        /// <summary>
        /// With -1, continues from the level after LevelUI's SuccessfulLevel, and only from Title.
        /// With a number in InGame, it starts a closing dissolve, and that loads currentLevel when
        /// it finishes. With a number in Title, it loads at once. In Opening or Closing it only
        /// overwrites currentLevel. For example, OpenToLevel(4) during Closing makes the closing
        /// dissolve load level 4.
        /// </summary>
        public void OpenToLevel(int levelNumber)
        {
            if (levelNumber == -1)
            {
                if (this.screenState != ScreenState.Title) return;

                this.currentLevel = levelUI.SuccessfulLevel + 1;

                TriggerOpeningAnimationAndLoadLevel();
            }
            else
            {
                this.currentLevel = levelNumber;

                if (screenState == ScreenState.InGame)
                {
                    // Unload the level, then load it.
                    TriggerClosingAnimation();
                }
                else if (screenState == ScreenState.Title)
                {
                    // Just load that level!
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
            // An 800 by 600 camera looks at the origin from the +Z side.
            camera = new Camera("TheCamera",
                                800,
                                600);
            camera.LookAt = new Vector3(0, 0, 0);
            camera.DirectionToViewer = new Vector3(0, 0, 1);
            camera.Update();
        }
        private void PrepareSystems()
        {
            // Construction order matters because the input systems take collisionSystem. Every
            // system is also kept in a field, because Update and Draw call them directly.
            SystemManager systemManager = new SystemManager();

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

            scriptsSystem = new ScriptsSystem();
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
        #endregion


        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Screen state advances first, so a win detected on the previous frame starts its
            // transition before the systems run again.
            UpdateScreenState((float)gameTime.ElapsedGameTime.TotalSeconds);
            
            camera.Update();
            levelUI.Update();

            // Captured each frame and copied to previousKeyboardState at the end of Update. A key
            // therefore counts as pressed only on the frame it goes down.
            currentKeyboardState = Keyboard.GetState();
            
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            base.Update(gameTime);

            // The order of the updates is organized. Intolerable spikes in performance are possible if not!
            inputSystem.Update(gameTime);
            mouseInputSystem.Update(gameTime);
            expirySystem.Update(gameTime);
            animationSystem.Update(gameTime);
            // Runs only the scripts flagged to be invoked on update. The ProcessEntities pass
            // follows below.
            scriptsSystem.Update(gameTime, ScriptFlags.InvokeOnUpdate);
            spawnerSystem.Update(gameTime);
            winningSystem.Update(gameTime);

            // The order of these process entities doesn't matter.
            // This is how each entity does the work required of it.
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

            UpdateMusic((float) gameTime.ElapsedGameTime.TotalSeconds);

            previousKeyboardState = currentKeyboardState;
        }

        /// <summary>
        /// Subtracts the frame time and plays at most one chord when the timer reaches zero. It
        /// adds the interval back instead of resetting, so any overshoot carries over. For example,
        /// 0.1 s left and a 0.25 s frame gives -0.15, a chord plays, and the timer becomes 1.85.
        /// The modulo wraps index 22 back to 0.
        /// </summary>
        private void UpdateMusic(float timeElapsed)
        {
            this.currentTime -= timeElapsed;
            if (currentTime <= 0)
            {
                string chord = chordToNotes[chordSequence[chordSequenceIndex]];
                musicManager.PlayChord(chord);
                this.currentTime += TimeBetweenChords;
                chordSequenceIndex++;
                chordSequenceIndex %= chordSequence.Length;
            }
        }

        /// <summary>
        /// True only on the first frame a key is down: it must be down now and up in the previous
        /// frame.
        /// </summary>
        private bool IsKeyPress(Keys key)
        {
            return currentKeyboardState.IsKeyDown(key)
                   && (!previousKeyboardState.IsKeyDown(key));
        }


        #region Screen State
        private void UpdateScreenState(float timeElapsed)
        {
            if (screenState == ScreenState.None)
            {
                screenState = ScreenState.Title;
            }
            else if (screenState == ScreenState.Title)
            {
                // Do literally nothing for now, wait for a level choice.
                return;
            }
            else if (screenState == ScreenState.Opening)
            {
                // When the countdown reaches zero, the freshly loaded level becomes playable and
                // the title fade restarts.
                this.transitionTimeLeft -= timeElapsed;
                if (transitionTimeLeft <= 0)
                {
                    screenState = ScreenState.InGame; ;
                    showTitleCountDown = TitleFadeTime;
                }
            }
            else if (screenState == ScreenState.InGame)
            {
                showTitleCountDown -= timeElapsed;

                // Checked on every InGame frame. TriggerClosingAnimation moves the state to
                // Closing, so the same win is not handled twice.
                if (winningSystem.Won)
                {
                    levelUI.SetSuccessfulLevel(this.levelLoader.LevelNumber);
                    TriggerClosingAnimation();

                    // Do the next level
                    currentLevel++;

                    // After the player relaxes or decides he's done, he goes back to the level selector screen,
                    // which will then call this game object's OpenToLevel() method.
                }
            }
            else if (screenState == ScreenState.Closing)
            {
                this.transitionTimeLeft -= timeElapsed;

                if (transitionTimeLeft <= 0)
                {
                    // Unload the level, then load the next.
                    var entitiesToDestroy = new List<int>();
                    // Collects and frees every entity owned by LevelObjectOwner, both shallowly,
                    // before the next level's entities are created.
                    EntityManager.Main.EnumerateEntitiesOwnedBy(LevelObjectOwner, entitiesToDestroy, EntityEnumeration.Shallow);
                    EntityManager.Main.Free(entitiesToDestroy, EntityFreeOptions.Shallow);
                    
                    TriggerOpeningAnimationAndLoadLevel();
                }
            }
        }

        /// <summary>
        /// Sets Closing, randomises the dissolve noise and restarts the transition timer. Level
        /// entities stay alive until the timer expires in UpdateScreenState.
        /// </summary>
        private void TriggerClosingAnimation()
        {
            screenState = ScreenState.Closing;

            // The noise offset and perlinSeed are chosen at random so each dissolve looks
            // different.
            perlinCenter = new Vector4((float)random.NextDouble(),
                                        (float)random.NextDouble(),
                                        (float)random.NextDouble(),
                                        (float)random.NextDouble());
            perlinSeed = (float)random.NextDouble();
            transitionTimeLeft = TotalTransitionTime;

            // ContentManager returns its already-loaded instance for a repeated asset name, so
            // loading here on each transition reuses the sound.
            Content.Load<SoundEffect>(@"Audio\Crackle").Play();
        }

        /// <summary>
        /// Loads the level before the dissolve starts, so the render target already shows the new
        /// level while it fades in.
        /// </summary>
        private void TriggerOpeningAnimationAndLoadLevel()
        {
            if (currentLevel <= NumberOfLevels)
            {
                // Load the appropriate level
                levelLoader.Load(currentLevel);

                screenState = ScreenState.Opening;
                transitionTimeLeft = TotalTransitionTime;

                perlinCenter = new Vector4((float)random.NextDouble(),
                            (float)random.NextDouble(),
                            (float)random.NextDouble(),
                            (float)random.NextDouble());
                perlinSeed = (float)random.NextDouble();


                // Trigger the crackle sound
                Content.Load<SoundEffect>(@"Audio\Crackle").Play();
            }
            else
            {
                //Show win message
                showWinningMessage = true;
                // currentLevel stays beyond NumberOfLevels here. Only OpenToLevel sets it back to
                // a level that can be loaded.
                screenState = ScreenState.Title;
            }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Set once all levels are beyond NumberOfLevels. The Title screen then adds an extra line.
        /// </summary>
        bool showWinningMessage = false;

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Draw the game to the render target
            this.GraphicsDevice.SetRenderTarget(renderTarget);
            // The world is drawn into the target in every state, but it is only composited in
            // InGame, Opening and Closing.
            this.GraphicsDevice.Clear(Color.Black);

            renderSystem.Draw(spriteBatch);
            laserSystem.Draw();
            entanglementSystem.Draw();

            // Now abandon this render target and put it onscreen
            this.GraphicsDevice.SetRenderTarget(null);

            // Clears the back buffer to the backdrop colour after switching back from the render
            // target.
            GraphicsDevice.Clear(new Color(20, 40, 40));

            if (this.screenState == ScreenState.InGame)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);
                spriteBatch.End();
                
                // The share of the title fade still left. For example, 0.5 s left of 2 gives 0.25,
                // and a negative countdown clamps to 0.
                var titleFade = MathHelper.Clamp(showTitleCountDown / TitleFadeTime, 0, 1);
                if (showTitleCountDown > 0)
                {
                    DrawTitle(Color.Lerp(Color.Transparent, Color.Silver, titleFade));
                }

                // The complement of the title fade. The corner label is right-aligned 20 px from
                // the right edge and sits 24 px above the bottom.
                var levelFade = 1 - titleFade;
                var x = GraphicsDevice.PresentationParameters.BackBufferWidth - (spriteFont.MeasureString(levelLoader.LevelName).X + 20);
		var y = GraphicsDevice.PresentationParameters.BackBufferHeight - 24;
                DrawTitle(Color.Lerp(Color.Transparent, Color.WhiteSmoke, levelFade), new Vector2(x, y));
            }
            else if (this.screenState == ScreenState.Opening ||
                this.screenState == ScreenState.Closing)
            {
                // Sampler slot 1 uses LinearWrap with the dissolve effect.
                GraphicsDevice.SamplerStates[1] = SamplerState.LinearWrap;
                dissolveEffect.Parameters["PerlinOffset"].SetValue(perlinCenter);
                dissolveEffect.Parameters["PerlinSeed"].SetValue(perlinSeed);

                // In Closing, progress falls from 1 to 0 as time runs out. Opening inverts it to
                // rise from 0 to 1. For example, 0.75 s left of 3 gives 0.25, which Opening turns
                // into 0.75.
                var percent = transitionTimeLeft / TotalTransitionTime;
                if (this.screenState == ScreenState.Opening)
                {
                    percent = 1 - percent;
                }

                dissolveEffect.Parameters["Progression"].SetValue(percent);

                spriteBatch.Begin(SpriteSortMode.Deferred,
                                BlendState.Opaque,
                                null, null, null,
                                dissolveEffect);
                spriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);
                spriteBatch.End();

                if (screenState == ScreenState.Opening)
                {
                    // During Opening, the level name shows at full silver. It fades only once
                    // InGame begins.
                    DrawTitle(Color.Silver);
                }
            }
            else if (this.screenState == ScreenState.Title)
            {
                // Draw some static title text
                spriteBatch.Begin();
                spriteBatch.DrawString(
                    spriteFont,
                    "Quantum Entanglement",
                    new Vector2(100, 120),
                    Color.WhiteSmoke);
                spriteBatch.DrawString(
                    spriteFont,
                    "Once two particles have become entangled, they continue",
                    new Vector2(50, 170),
                    Color.Silver);
                spriteBatch.DrawString(
                    spriteFont,
                    "to share state no matter how far apart they become.",
                    new Vector2(50, 200),
                    Color.Silver);
                spriteBatch.DrawString(
                    spriteFont,
                    "This is their story.",
                    new Vector2(50, 230),
                    Color.Silver);
                if (showWinningMessage)
                {
                    spriteBatch.DrawString(
                        spriteFont,
                        "And it was mastered.",
                        new Vector2(100, 260),
                        Color.LightYellow);
                }
                // Loaded through Content every Title frame, which reuses the asset the
                // ContentManager has already loaded.
                spriteBatch.Draw(Content.Load<Texture2D>("Textures\\Logo"), new Vector2(514, 354), new Color(128, 128, 128, 128));
                spriteBatch.End();
            }

            // Drawn after every screen state, so the level UI is always on top.
            levelUI.Draw(spriteBatch);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Returns -1 in every state except InGame, even while a level is opening or closing.
        /// </summary>
        public int GetCurrentLevelForUI()
        {
            return screenState == ScreenState.InGame ? currentLevel : -1;
        }

        /// <summary>
        /// Centres the level name horizontally, a third of the way down the screen, unless a
        /// position is given. A black copy with the same alpha is drawn 1 px down-right as a
        /// shadow, so the text fades as one.
        /// </summary>
        private void DrawTitle(Color color, Vector2? position = null)
        {
            var titleSize = spriteFont.MeasureString(levelLoader.LevelName);
            var titlePositionX = (this.GraphicsDevice.PresentationParameters.BackBufferWidth - titleSize.X) * 0.5f;
            var titlePositionY = (this.GraphicsDevice.PresentationParameters.BackBufferHeight - titleSize.Y) * 0.333f;
            if (position != null)
            {
                titlePositionX = position.Value.X;
                titlePositionY = position.Value.Y;
            }

            spriteBatch.Begin();
            spriteBatch.DrawString(spriteFont, levelLoader.LevelName, 
                new Vector2(titlePositionX + 1, titlePositionY + 1),
                new Color(0, 0, 0, color.A));
            spriteBatch.DrawString(spriteFont, levelLoader.LevelName, 
                new Vector2(titlePositionX, titlePositionY), color);
            spriteBatch.End();
        }
        #endregion
    }
}
