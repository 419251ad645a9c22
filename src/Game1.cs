/*
 * Runs a full-screen XNA firecracker game driven by up to four gamepads, moving between a start
 * screen, the main play state, a purchase-rights prompt, an upsell screen and an exit confirmation
 * held in the state field. Update reads every pad into a current/previous state grid so each state
 * can react to fresh button presses, and Draw renders whichever screen the same state selects. In
 * the main state, button presses spawn Fred explosion entries that pick one of five frame strips
 * from a set, play a matching sound cue and join fredList. UpdateFred ages and animates these
 * entries each update and removes finished or expired ones, and Draw paints each entry's current
 * frame under the controls overlay. Trial-mode builds swap some buttons for upsell and marketplace
 * actions that go through the Guide.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FirecrackerHD
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Texture2D startBackground;
        /// <summary>
        /// Sized from the start-screen image, this rectangle serves as the screen extent
        /// everywhere: it bounds random explosion positions, centres every dialog, and is the
        /// target rectangle for full-screen explosions.
        /// </summary>
        Rectangle backgroundRectangle;

        /// <summary>
        /// Selects both the input handling in Update and the screen painted in Draw; ExitGame is
        /// the exit confirmation screen, not the point of exit, which happens only when A is
        /// pressed there.
        /// </summary>
        public enum GameState { GetPlayerInput, MainGame, NoPurchasePowerInGame, Upsell, ExitGame }
        GameState state;

        GamePadState gamePadState;
        /// <summary>
        /// Row 0 holds this update's state for pads 0 to 3 and row 1 the previous update's, so a
        /// button counts as a new press only when it is pressed in row 0 and released in row 1.
        /// </summary>
        GamePadState[,] myGamePadStates;

        Texture2D startButton;

        GameObject startButtonObj;

        Texture2D mainGUI;
        Texture2D mainGUITrial;

        GameObject mainGUIObj;

        /// <summary>
        /// GUIisUp and GUIdismissed together drive the controls overlay: up and dismissed makes
        /// MainGame call DropDown, down and not dismissed makes it call MoveUp, and the other two
        /// pairs call neither. Setting GUIdismissed to false on the way back to MainGame therefore
        /// brings MoveUp into play whenever the overlay is down.
        /// </summary>
        bool GUIisUp;
        bool GUIdismissed;

        Texture2D exitBox;
        Texture2D exitBoxTrial;

        Texture2D noPuchasePowerSigninBox;

        Texture2D upsellScreen;

        /// <summary>
        /// Set when a pad presses Start or A on the start screen; it is the pad mapped to the first
        /// logical gamer.
        /// </summary>
        PlayerIndex controllingPlayer;
        SignedInGamer gamer;
        string playerName;

        #region Texture2D Arrays
        //Explosion Set A
        Texture2D[] SetA_1;
        Texture2D[] SetA_2;
        Texture2D[] SetA_3;
        Texture2D[] SetA_4;
        Texture2D[] SetA_5;

        //Explosion Set B
        Texture2D[] SetB_1;
        Texture2D[] SetB_2;
        Texture2D[] SetB_3;
        Texture2D[] SetB_4;
        Texture2D[] SetB_5;

        //Explosion Set C
        Texture2D[] SetC_1;
        Texture2D[] SetC_2;
        Texture2D[] SetC_3;
        Texture2D[] SetC_4;
        Texture2D[] SetC_5;

        // Jagged array storing Texture2D waypoint arrays
        Texture2D[][] SetAarray;
        Texture2D[][] SetBarray;
        Texture2D[][] SetCarray;

        #endregion

        #region Audio Stuff

        /// <summary>
        /// The XACT engine, wave bank and sound bank are created in LoadContent; every cue in the
        /// game is played through this sound bank.
        /// </summary>
        static AudioEngine audio;
        static WaveBank FirecrackerWavebank;
        static SoundBank FirecrackerSoundbank;

        #endregion

        #region List and Random Stuff
     
        /// <summary>
        /// Live explosions; entries are added by AddFredParticle, aged and animated by UpdateFred
        /// and drawn by Draw in list order, so later explosions are painted over earlier ones.
        /// </summary>
        List<Fred> fredList = new List<Fred>();

        /// <summary>
        /// randomizer picks each Fred's angle, explosionAnimationRandomizer its strip and
        /// explosionPositionRandomizer where Set A explosions appear.
        /// </summary>
        Random randomizer;
        Random explosionAnimationRandomizer;
        Random explosionPositionRandomizer;
        Random explosionSoundRandomizer;

        #endregion

        /// <summary>
        /// Set when A is pressed on the purchase-rights screen and cleared once the marketplace is
        /// opened or the gamer proves unable to buy; while set, that screen rechecks the stored
        /// gamer each update.
        /// </summary>
        bool intentToBuyGame;
        /// <summary>
        /// Chooses the Fred rectangle in AddFredParticle: true keeps the first frame's own size at
        /// the spawn point, false stretches the explosion over backgroundRectangle.
        /// </summary>
        bool keepRectangleSize;

        /// <summary>
        /// Cue name prefixes for Sets A, B and C, matched to buttons in MainGame; AddFredParticle
        /// builds the full cue name from them.
        /// </summary>
        string soundIDA = "soundA";
        string soundIDB = "soundB";
        string soundIDC = "soundC";

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // The gamer services component must be running for the Guide, SignedInGamers and
            // trial-mode checks used in Update.
            Components.Add(new GamerServicesComponent(this));

            // These are preferences applied when the device is created; the game lays out its
            // screens from backgroundRectangle, not from these numbers.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.IsFullScreen = true;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Play begins on the start screen and stays there until some acceptable pad presses
            // Start or A.
            state = GameState.GetPlayerInput;

            // The grid is created zeroed, so row 1 starts with every button released and a button
            // already held at launch counts as a new press on the first update.
            myGamePadStates = new GamePadState[2, 4];

            // The overlay starts up and not dismissed, so neither DropDown nor MoveUp runs until
            // Start is pressed in MainGame.
            GUIisUp = true;
            GUIdismissed = false;

            randomizer = new Random();
            explosionAnimationRandomizer = new Random();
            explosionPositionRandomizer = new Random();
            explosionSoundRandomizer = new Random();

            // Create explosion set arrays
            //Set A
            SetA_1 = new Texture2D[12];
            // Each length is the number of frames LoadContent loads for that strip, named from 0
            // to length minus one; a length larger than the frames under Content makes
            // Content.Load throw.
            SetA_2 = new Texture2D[10];
            SetA_3 = new Texture2D[32];
            SetA_4 = new Texture2D[9];
            SetA_5 = new Texture2D[14];

            //Set B
            SetB_1 = new Texture2D[108];
            SetB_2 = new Texture2D[122];
            SetB_3 = new Texture2D[53];
            SetB_4 = new Texture2D[129];
            SetB_5 = new Texture2D[128];

            //Set C
            SetC_1 = new Texture2D[42];
            SetC_2 = new Texture2D[37];
            SetC_3 = new Texture2D[41];
            SetC_4 = new Texture2D[36];
            SetC_5 = new Texture2D[31];


            // Each set holds five strips so AddFredParticle can index it with a value from 0 to 4;
            // the slots stay null until LoadContent fills them.
            SetAarray = new Texture2D[5][];
            SetBarray = new Texture2D[5][];
            SetCarray = new Texture2D[5][];

            // base.Initialize runs LoadContent, so every array above must exist before this call.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            #region General Stuff
            //Load Start Screen and define background Rectangle 
            startBackground = Content.Load<Texture2D>(@"Background\Screen_PressAToStart");
            // For a 1280 by 720 screen image this would be (0, 0, 1280, 720) with Center at (640,
            // 360); every screen-relative position below depends on this rectangle.
            backgroundRectangle = new Rectangle(0, 0, startBackground.Width, startBackground.Height);

            //Load No Purchase Power Signin Box
            noPuchasePowerSigninBox = Content.Load<Texture2D>(@"DialogBoxes\Image_PurchasePower");

            //Load Boxes
            exitBox = Content.Load<Texture2D>(@"DialogBoxes\Image_ExitConfirmation");
            // Trial and full versions of the exit box and controls image are both loaded; Draw
            // picks one by Guide.IsTrialMode each frame.
            exitBoxTrial = Content.Load<Texture2D>(@"DialogBoxes\Image_ExitConfirmation_Trial");
            upsellScreen = Content.Load<Texture2D>(@"DialogBoxes\Image_UpSell");

            //Load Main GUI
            mainGUI = Content.Load<Texture2D>(@"Background\Image_Controls");
            mainGUITrial = Content.Load<Texture2D>(@"Background\Image_Controls_Trial");
            // The overlay and the start prompt are GameObject instances built with the start image
            // and screen rectangle; Draw reads their texture and rectangle fields, and Update
            // calls DropDown, MoveUp and Pulse on them.
            mainGUIObj = new GameObject(mainGUI, startBackground, backgroundRectangle);

            startButton = Content.Load<Texture2D>(@"Image_PressAToStart");
            startButtonObj = new GameObject(startButton, startBackground, backgroundRectangle);
            #endregion

            #region Explosion Stuff
            //Load explosion images 
            //SetA

            for (int i = 0; i < SetA_1.Length; i++)
            {
                // Asset names come from folder and index: with i = 3 this loads SetA_1\SetA_1_3
                // from the content root. All fifteen loops follow the same pattern.
                SetA_1[i] = Content.Load<Texture2D>(string.Format(@"SetA_1\SetA_1_" + "{0}", i));
            }
            for (int i = 0; i < SetA_2.Length; i++)
            {
                SetA_2[i] = Content.Load<Texture2D>(string.Format(@"SetA_2\SetA_2_" + "{0}", i));
            }
            for (int i = 0; i < SetA_3.Length; i++)
            {
                SetA_3[i] = Content.Load<Texture2D>(string.Format(@"SetA_3\SetA_3_" + "{0}", i));
            }
            for (int i = 0; i < SetA_4.Length; i++)
            {
                SetA_4[i] = Content.Load<Texture2D>(string.Format(@"SetA_4\SetA_4_" + "{0}", i));
            }
            for (int i = 0; i < SetA_5.Length; i++)
            {
                SetA_5[i] = Content.Load<Texture2D>(string.Format(@"SetA_5\SetA_5_" + "{0}", i));
            }

            for (int i = 0; i < SetB_1.Length; i++)
            {
                SetB_1[i] = Content.Load<Texture2D>(string.Format(@"SetB_1\SetB_1_" + "{0}", i));
            }
            for (int i = 0; i < SetB_2.Length; i++)
            {
                SetB_2[i] = Content.Load<Texture2D>(string.Format(@"SetB_2\SetB_2_" + "{0}", i));
            }
            for (int i = 0; i < SetB_3.Length; i++)
            {
                SetB_3[i] = Content.Load<Texture2D>(string.Format(@"SetB_3\SetB_3_" + "{0}", i));
            }
            for (int i = 0; i < SetB_4.Length; i++)
            {
                SetB_4[i] = Content.Load<Texture2D>(string.Format(@"SetB_4\SetB_4_" + "{0}", i));
            }
            for (int i = 0; i < SetB_5.Length; i++)
            {
                SetB_5[i] = Content.Load<Texture2D>(string.Format(@"SetB_5\SetB_5_" + "{0}", i));
            }

            for (int i = 0; i < SetC_1.Length; i++)
            {
                SetC_1[i] = Content.Load<Texture2D>(string.Format(@"SetC_1\SetC_1_" + "{0}", i));
            }
            for (int i = 0; i < SetC_2.Length; i++)
            {
                SetC_2[i] = Content.Load<Texture2D>(string.Format(@"SetC_2\SetC_2_" + "{0}", i));
            }
            for (int i = 0; i < SetC_3.Length; i++)
            {
                SetC_3[i] = Content.Load<Texture2D>(string.Format(@"SetC_3\SetC_3_" + "{0}", i));
            }
            for (int i = 0; i < SetC_4.Length; i++)
            {
                SetC_4[i] = Content.Load<Texture2D>(string.Format(@"SetC_4\SetC_4_" + "{0}", i));
            }
            for (int i = 0; i < SetC_5.Length; i++)
            {
                SetC_5[i] = Content.Load<Texture2D>(string.Format(@"SetC_5\SetC_5_" + "{0}", i));
            }
            #endregion

            #region Explosion Set Stuff
            // Add explosion array's into Jagged array 
            SetAarray[0] = SetA_1;
            // Slot n holds strip n + 1, so a random index of 0 picks SetA_1 and plays cue
            // soundA_0; reordering these slots changes which sound goes with which strip.
            SetAarray[1] = SetA_2;
            SetAarray[2] = SetA_3;
            SetAarray[3] = SetA_4;
            SetAarray[4] = SetA_5;

            SetBarray[0] = SetB_1;
            SetBarray[1] = SetB_2;
            SetBarray[2] = SetB_3;
            SetBarray[3] = SetB_4;
            SetBarray[4] = SetB_5;

            SetCarray[0] = SetC_1;
            SetCarray[1] = SetC_2;
            SetCarray[2] = SetC_3;
            SetCarray[3] = SetC_4;
            SetCarray[4] = SetC_5;
            #endregion

            #region Audio Stuff
            //Load Audio assets.
            audio = new AudioEngine(@"Content\Sound\FirecrackerHD.xgs");
            // These paths are opened by the XACT constructors rather than through ContentManager,
            // which is why they carry the Content folder prefix themselves.
            FirecrackerWavebank = new WaveBank(audio, @"Content\Sound\FirecrackerWB.xwb");
            FirecrackerSoundbank = new SoundBank(audio, @"Content\Sound\FirecrackerSB.xsb");

            // Play Sound -- marking end of load time.
            FirecrackerSoundbank.PlayCue("soundGameLoaded");
            #endregion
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
            int gp;

            // Update first reads all four pads into row 0, then runs the handler for the current
            // state, and at the end copies row 0 into row 1; the handlers and IsAcceptablePad rely
            // on that order.
            for (gp = 0; gp < 4; gp++)
                myGamePadStates[0, gp] = GamePad.GetState((PlayerIndex)gp);

            gamePadState = GamePad.GetState(controllingPlayer);

            // A state set inside a handler takes effect on the next update; the rest of the
            // current handler, including its remaining pad iterations, still runs this update.
            switch (state)
            {
                    #region GetPlayerInput
                case GameState.GetPlayerInput:
                    {
                        int index;
                        // The start prompt's Pulse is called once per update while this screen is
                        // shown.
                        startButtonObj.Pulse();
             
                        for (index = 0; index < 4; index++)
                        {
                            // Any acceptable pad can start the game, and Start or A are treated
                            // alike. This check uses raw current state, not the edge test, so the
                            // A that starts the game stays held. The copy at the end of Update puts
                            // it in the previous row too, so MainGame sees no new press and fires
                            // no explosion until A is pressed again.
                            if ((IsAcceptablePad(index)) && (GamePad.GetState((PlayerIndex)index).Buttons.Start == ButtonState.Pressed) || (IsAcceptablePad(index)) && (GamePad.GetState((PlayerIndex)index).Buttons.A == ButtonState.Pressed))
                            {
                                // Record which index is used to make devide choice.
                                // From this point on we will only use the chosen index.
                                LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, (PlayerIndex)index);

                                // The pad loop goes on after a match, so if several pads press in
                                // the same update the highest index ends up as controllingPlayer.
                                controllingPlayer = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);

                                // Check for a signed in gamer.
                                gamer = Gamer.SignedInGamers[controllingPlayer];

                                // Grab the gamertag of the player.
                                if (gamer != null)
                                {
                                    // With nobody signed in on that pad, gamer is null and
                                    // playerName keeps its previous value, which is null before
                                    // any sign-in.
                                    playerName = gamer.Gamertag;
                                }

                                // Change to playing mode;
                                state = GameState.MainGame;

                            }
                        }
                    }
                    break;
                    #endregion

                    #region MainGame
                case GameState.MainGame:

                    #region Main GamePad Checks ASTXY

                    int z;

                    // Each pad is checked on its own, so any acceptable pad can drive the main
                    // game, not only controllingPlayer, and several presses in one update all take
                    // effect in pad order.
                    for (z = 0; z < 4; z++)
                    {
                        if (IsAcceptablePad(z) && GUIisUp)
                        {
                            // Start toggles the overlay: while it is up a new press marks it
                            // dismissed, and while it is down a new press clears the mark. After
                            // Initialize, GUIisUp changes only through the ref calls after this
                            // loop, so both checks see the same value within one update.
                            if ((myGamePadStates[0, z].Buttons.Start == ButtonState.Pressed) &&
                            (myGamePadStates[1, z].Buttons.Start == ButtonState.Released))
                            {
                                GUIdismissed = true;
                                FirecrackerSoundbank.PlayCue("soundControls");
                            }
                        }
                        if (IsAcceptablePad(z) && !GUIisUp)
                        {
                            if ((myGamePadStates[0, z].Buttons.Start == ButtonState.Pressed) &&
                                (myGamePadStates[1, z].Buttons.Start == ButtonState.Released))
                            {
                                GUIdismissed = false;
                                FirecrackerSoundbank.PlayCue("soundControls");
                            }
                        }

                        if (IsAcceptablePad(z))
                        {
                            if ((myGamePadStates[0, z].Buttons.Back == ButtonState.Pressed) &&
                            (myGamePadStates[1, z].Buttons.Back == ButtonState.Released))
                            {
                                // Back works in trial and full modes alike and only opens the exit
                                // confirmation.
                                state = GameState.ExitGame;
                            }
                        }

                        if (IsAcceptablePad(z))
                        {
                            if ((myGamePadStates[0, z].Buttons.A == ButtonState.Pressed) &&
                            (myGamePadStates[1, z].Buttons.A == ButtonState.Released))
                            {
                                // Each coordinate is a random fraction of the screen centre, so
                                // the explosion's upper-left corner lands in the top-left quarter;
                                // with Center at (640, 360), NextDouble values 0.5 and 0.25 give
                                // (320, 90).
                                Vector2 explosionPosition = new Vector2((float)explosionPositionRandomizer.NextDouble() * backgroundRectangle.Center.X, (float)explosionPositionRandomizer.NextDouble() * backgroundRectangle.Center.Y);
                                keepRectangleSize = true;
                                // Set A keeps its frame size at that point and lives at most 3000
                                // ms; it is the only explosion available in trial mode.
                                AddFredExplosion(explosionPosition, 1, 3000, gameTime, soundIDA, keepRectangleSize, SetAarray);
                            }
                        }
                        

                        #region Trial Checks
                        // In trial mode X, B and Y lead toward buying rather than to explosions;
                        // the else branch gives the full version B and Y explosions instead.
                        if (Guide.IsTrialMode)
                        {
                            if (IsAcceptablePad(z))
                            {
                                if ((myGamePadStates[0, z].Buttons.X == ButtonState.Pressed) &&
                                (myGamePadStates[1, z].Buttons.X == ButtonState.Released))
                                {
                                    GUIdismissed = false;
                                    // This local hides the gamer field, so the purchase check here
                                    // leaves the stored gamer unchanged; it looks up whoever is
                                    // signed in on the pad that pressed X.
                                    SignedInGamer gamer = Gamer.SignedInGamers[(PlayerIndex)z];

                                    if (gamer != null && gamer.Privileges.AllowPurchaseContent)
                                    {
                                        // Guide calls are made only while the Guide is hidden,
                                        // since showing it while visible throws
                                        // GuideAlreadyVisibleException.
                                        if (!Guide.IsVisible)
                                        {
                                            Guide.ShowMarketplace(gamer.PlayerIndex);
                                        }
                                    }
                                    else
                                    {
                                        // A pad with no signed-in gamer, or one without purchase
                                        // rights, goes to the purchase-rights prompt instead.
                                        state = GameState.NoPurchasePowerInGame;
                                    }

                                }
                            }

                            if (IsAcceptablePad(z))
                            {
                                if ((myGamePadStates[0, z].Buttons.B == ButtonState.Pressed) &&
                                    (myGamePadStates[1, z].Buttons.B == ButtonState.Released))
                                {
                                    FirecrackerSoundbank.PlayCue("soundUpSell");
                                    // B and Y share the upsell screen; its own handler then
                                    // decides between the marketplace and the purchase-rights
                                    // prompt.
                                    state = GameState.Upsell;
                                }
                            }

                            if (IsAcceptablePad(z))
                            {
                                if ((myGamePadStates[0, z].Buttons.Y == ButtonState.Pressed) &&
                                    (myGamePadStates[1, z].Buttons.Y == ButtonState.Released))
                                {
                                    FirecrackerSoundbank.PlayCue("soundUpSell");
                                    state = GameState.Upsell;
                                }
                            }
                        }
                        else if (!Guide.IsTrialMode)
                        {
                            // Full version: B plays a Set C explosion and Y a Set B explosion,
                            // both drawn over the whole screen.
                            if (IsAcceptablePad(z))
                            {
                                if ((myGamePadStates[0, z].Buttons.B == ButtonState.Pressed)
                                    && (myGamePadStates[1, z].Buttons.B == ButtonState.Released))
                                {
                                    // The zero position does not place the drawing, because
                                    // keepRectangleSize false makes AddFredParticle use
                                    // backgroundRectangle as the explosion rectangle.
                                    Vector2 upperLeft = Vector2.Zero;
                                    keepRectangleSize = false;
                                    AddFredExplosion(upperLeft, 1, 3000, gameTime, soundIDC, keepRectangleSize, SetCarray);
                                }
                            }

                            if (IsAcceptablePad(z))
                            {
                                if ((myGamePadStates[0, z].Buttons.Y == ButtonState.Pressed) &&
                                    (myGamePadStates[1, z].Buttons.Y == ButtonState.Released))
                                {
                                    keepRectangleSize = false;
                                    Vector2 upperLeft = Vector2.Zero;
                                    // Set B uses a 10000 ms max age where A and C use 3000, which
                                    // outlasts their strips of 9 to 42 frames at 3 updates each.
                                    // Set B's strips are much longer, with 53 to 129 frames, so a
                                    // 3000 ms limit would cut most of them off early. Removal
                                    // still happens at whichever comes first: the last frame or
                                    // the max age.
                                    AddFredExplosion(upperLeft, 1, 10000, gameTime, soundIDB, keepRectangleSize, SetBarray);
                                }
                            }
                        }
                        #endregion
                    }
                        
                    #endregion

                    #region Image Drop Down
                    // Both flags go by ref so the GameObject can change them; this pair keeps
                    // calling DropDown each update until one of them changes.
                    if (GUIisUp && GUIdismissed)
                    {
                        mainGUIObj.DropDown(ref GUIisUp, ref GUIdismissed);
                    }

                    // The opposite pair calls MoveUp, so any GUIdismissed = false set while the
                    // overlay is down leads here on the next MainGame update.
                    if (!GUIisUp && !GUIdismissed)
                    {
                        mainGUIObj.MoveUp(ref GUIisUp, ref GUIdismissed);
                    }
                    #endregion

                    #region FredCollection Stuff
                    // Explosions only age and animate here; other states skip UpdateFred, but ages
                    // come from total game time, so an explosion past its MaxAge when play resumes
                    // is removed at the next MainGame update.
                    if (fredList.Count > 0)
                    {
                        UpdateFred(gameTime);
                    }
                    #endregion

                    break;
                    #endregion

                    #region NoPurchasePowerInGame
                case GameState.NoPurchasePowerInGame:
                
                // Purchase-rights prompt: B returns to play, and A opens the sign-in pane and sets
                // intentToBuyGame.
                for (int i = 0; i < 4; i++)
                {
                    if (IsAcceptablePad(i))
                    {
                        if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                            (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                        {
                            GUIdismissed = false;
                            state = GameState.MainGame;
                        }
                    }

                    if (IsAcceptablePad(i))
                    {
                        if ((myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) &&
                            (myGamePadStates[1, i].Buttons.A == ButtonState.Released))
                        {
                            // ShowSignIn returns at once while the pane stays open, so the gamer
                            // read just below is whoever was signed in on pad i at the moment A
                            // was pressed.
                            if (!Guide.IsVisible)
                            {
                                GUIdismissed = false;
                                
                                // prompt user to sign in
                                Guide.ShowSignIn(1, true);

                                intentToBuyGame = true;

                                // p/u new signed in gamer
                                gamer = Gamer.SignedInGamers[(PlayerIndex)i];
                            }
                        }
                    }

                    // This check sits inside the pad loop, so it runs in the same update as the A
                    // press and again for every later pad and update while the flag stays set.
                    if (intentToBuyGame)
                    {
                        // With a gamer who can buy, the marketplace opens only after the sign-in
                        // pane has closed, so the flag stays set and this branch is retried each
                        // update until the Guide is hidden.
                        if (gamer != null && gamer.Privileges.AllowPurchaseContent)
                        {
                            if (!Guide.IsVisible)
                            {
                                Guide.ShowMarketplace(gamer.PlayerIndex);

                                intentToBuyGame = false;

                                // now that we have access to content, we return to play
                                state = GameState.MainGame;
                            }
                        }
                        else
                        {
                            // Without a gamer or purchase rights the attempt is dropped and play
                            // resumes at once; when A found nobody signed in this happens in the
                            // same update, while the sign-in pane is still showing.
                            intentToBuyGame = false;
                            state = GameState.MainGame;
                        }
                    }
                }
                    break;
                    #endregion

                    #region Upsell
                case GameState.Upsell:
                    // Upsell: A, B or Y tries to buy through the pressing pad's gamer, and X
                    // returns to play.
                    for (int i = 0; i < 4; i++)
                    {
                        if ((IsAcceptablePad(i) && (myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) 
                            && (myGamePadStates[1, i].Buttons.A == ButtonState.Released))
                            || (IsAcceptablePad(i) && (myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) 
                            && (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                            || (IsAcceptablePad(i) && (myGamePadStates[0, i].Buttons.Y == ButtonState.Pressed) 
                            && (myGamePadStates[1, i].Buttons.Y == ButtonState.Released)))
                        {
                            // Unlike the trial-mode X checks, this writes the gamer field,
                            // replacing the one stored from the start screen or the purchase
                            // prompt.
                            gamer = Gamer.SignedInGamers[(PlayerIndex)i];

                            if (gamer != null && gamer.Privileges.AllowPurchaseContent)
                            {
                                if (!Guide.IsVisible)
                                {
                                    Guide.ShowMarketplace(gamer.PlayerIndex);
                                }
                                // Play resumes whether or not the marketplace could open, so if
                                // the Guide is already visible no marketplace is shown for this
                                // press.
                                state = GameState.MainGame;
                            }
                            else
                            {
                                GUIdismissed = false;
                                state = GameState.NoPurchasePowerInGame;
                            }
                        }    

                        if (IsAcceptablePad(i))
                        {
                            if ((myGamePadStates[0, i].Buttons.X == ButtonState.Pressed)
                                && (myGamePadStates[1, i].Buttons.X == ButtonState.Released))
                            {
                                GUIdismissed = false;
                                state = GameState.MainGame;
                            }
                        }
                    }
                    break;
                    #endregion

                    #region ExitGame
                case GameState.ExitGame:
                    {
                        // Exit confirmation: A exits, B returns to play, and in trial mode X
                        // offers a purchase while the confirmation stays on screen.
                        for (int i = 0; i < 4; i++)
                        {
                            if (IsAcceptablePad(i))
                            {
                                if ((myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) &&
                                    (myGamePadStates[1, i].Buttons.A == ButtonState.Released))
                                {
                                    // Exit asks the game to end; the loop still checks the
                                    // remaining pads in this update.
                                    this.Exit();
                                }
                            }
                            if (IsAcceptablePad(i))
                            {
                                if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                                    (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                                {
                                    GUIdismissed = false;
                                    state = GameState.MainGame;
                                }
                            }

                            #region Trial mode checks
                            if (Guide.IsTrialMode)
                            {
                                if (IsAcceptablePad(i))
                                {
                                    if ((myGamePadStates[0, i].Buttons.X == ButtonState.Pressed)
                                        && (myGamePadStates[1, i].Buttons.X == ButtonState.Released))
                                    {
                                        SignedInGamer gamer = Gamer.SignedInGamers[(PlayerIndex)i];

                                        if (gamer != null && gamer.Privileges.AllowPurchaseContent)
                                        {
                                            if (!Guide.IsVisible)
                                            {
                                                Guide.ShowMarketplace(gamer.PlayerIndex);
                                            }
                                        }
                                        else
                                        {
                                            GUIdismissed = false;
                                            state = GameState.NoPurchasePowerInGame;
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    break; 
                    #endregion
            }
            
            // This must follow every handler: copying earlier would make row 0 equal row 1, and no
            // edge test above could ever succeed.
            for (gp = 0; gp < 4; gp++)
                myGamePadStates[1, gp] = myGamePadStates[0, gp];

            // The XACT engine needs this call on every update to keep its cues playing and
            // advancing.
            audio.Update();

            base.Update(gameTime);
        }

        #region UpdateFred
        
        /// <summary>
        /// The list is walked backward so that RemoveAt(i) does not shift entries that have not
        /// been visited yet.
        /// </summary>
        private void UpdateFred(GameTime gameTime)
        {
            // BirthTime and MaxAge are in milliseconds of total game time. For example, a Fred
            // born at 5000 with MaxAge 3000 is removed once time passes 8000.
            float time = (float)gameTime.TotalGameTime.TotalMilliseconds;

            // Loop through particles.
            for (int i = fredList.Count - 1; i >= 0; --i)
            {
                // The Fred is read into a local, changed through ref calls, and stored back at
                // index i; if Fred is a value type, changes made only to the local would never
                // reach the list.
                Fred fred = fredList[i];

                // how old is this particle
                float age = time - fred.BirthTime;

                // If particle is older than its max age, destroy it
                if ((fred.IsDoneExploding == true) || (age > fred.MaxAge))
                {
                    // Removal takes whichever comes first: the strip reaching its end, or an age
                    // strictly above MaxAge, so an age exactly equal to MaxAge survives one more
                    // update.
                    fredList.RemoveAt(i);
                }
                else 
                {
                        // The position is pinned to the spawn point each update, so explosions
                        // never move; drawing uses FredRectangle, which is fixed at spawn.
                        fred.Position.Y = fred.OrginalPosition.Y;
                        fred.Position.X = fred.OrginalPosition.X;

                        // AnimationStartTime is 0 for every Fred added here, and AddFredExplosion
                        // runs before UpdateFred within MainGame, so animation starts in the same
                        // update that spawned the Fred, at age 0.
                        if (age >= fred.AnimationStartTime)
                        {
                            fred.IsExploding = true;
                        }
                   

                    // Determine Animation
                    AnimateFredParticles(ref fred, fred.AnimationArray);

                    // Save all modified properties of particle 
                    fredList[i] = fred;
                }
            }
        }
        #endregion

        #region IsAcceptablePad
        /// <summary>
        /// A pad qualifies when it is connected in row 0 and is neither a guitar nor an alternate
        /// guitar. It reads row 0, so it is only meaningful after the refresh at the start of
        /// Update, and it queries the pad's capabilities on every call.
        /// </summary>
        private bool IsAcceptablePad(int index)
        {
            if (myGamePadStates[0, index].IsConnected)
            {
                if (GamePad.GetCapabilities((PlayerIndex)index).GamePadType != GamePadType.Guitar)
                {
                    if (GamePad.GetCapabilities((PlayerIndex)index).GamePadType != GamePadType.AlternateGuitar)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            // Deferred sorting draws in call order, so explosions come out under the overlay drawn
            // after them; NonPremultiplied blending treats each texture's alpha as straight rather
            // than premultiplied.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            switch (state)
            {
                #region Start Screen/Press A to Start
                case GameState.GetPlayerInput:
                    spriteBatch.Draw(startBackground, backgroundRectangle, Color.White);
                    // The prompt is tinted from the GameObject's color and alpha fields rather
                    // than drawn in plain white.
                    spriteBatch.Draw(startButtonObj.texture, startButtonObj.rectangle, 
                        new Color(startButtonObj.color, startButtonObj.alpha));
                    break;
                #endregion

                #region Main Game
                case GameState.MainGame:
                    
                    #region Fred Explosion Drawing
                    // Only MainGame draws explosions, so they are hidden behind dialogs and
                    // reappear on return if they are still alive.
                    for (int i = 0; i < fredList.Count; i++)
                        {
                            Fred currentFred = fredList[i];

                            DrawFredExplosion(ref i, currentFred.AnimationArray);
                        }
                        
                    #endregion

                        #region Main Display
                        #region Trial
                        // The trial image is drawn into the same rectangle as the full overlay, so
                        // DropDown and MoveUp move it in the same way.
                        if (Guide.IsTrialMode)
                        {
                            spriteBatch.Draw(mainGUITrial, mainGUIObj.rectangle, Color.White); 
                            #endregion
                        }

                        #region No Trial
                        else
                        {
                            spriteBatch.Draw(mainGUIObj.texture, mainGUIObj.rectangle, Color.White); 
                        }
                        #endregion
                    

                    #endregion
                    break;
                #endregion

                #region No Purchase Power
                case GameState.NoPurchasePowerInGame:

                    // Dialogs are centred by subtracting half their size from the screen centre
                    // and truncating to int; with Center at (640, 360), a 600 by 400 box starts at
                    // (340, 160).
                    int noPanelOriginX = (int)(backgroundRectangle.Center.X - 0.5f * noPuchasePowerSigninBox.Width);
                    int noPanelOriginY = (int)(backgroundRectangle.Center.Y - 0.5f * noPuchasePowerSigninBox.Height);
                    Rectangle noDialogRectangle = new Rectangle(noPanelOriginX, noPanelOriginY,
                                                                  noPuchasePowerSigninBox.Width, noPuchasePowerSigninBox.Height);
                    
                    // The purchase-rights prompt always sits over the trial overlay image; in
                    // Update this state is only reached from trial-mode actions.
                    spriteBatch.Draw(mainGUITrial, mainGUIObj.rectangle, Color.White);
                    spriteBatch.Draw(noPuchasePowerSigninBox, noDialogRectangle, Color.White);
                    break;
                #endregion

                #region Upsell
                case GameState.Upsell:
                    int upsellPanelOriginX = (int)(backgroundRectangle.Center.X - 0.5f * upsellScreen.Width);
                    int upsellPanelOriginY = (int)(backgroundRectangle.Center.Y - 0.5f * upsellScreen.Height);
                    Rectangle upsellDialogRectangle = new Rectangle(upsellPanelOriginX, upsellPanelOriginY,
                                                                  upsellScreen.Width, upsellScreen.Height);

                    // The upsell screen is drawn alone over the black clear, without the overlay.
                    spriteBatch.Draw(upsellScreen, upsellDialogRectangle, Color.White);

                    break;
                #endregion

                #region Exit Game
                case GameState.ExitGame:
                    int exitPanelOriginX = (int)(backgroundRectangle.Center.X - 0.5f * exitBox.Width);
                    int exitPanelOriginY = (int)(backgroundRectangle.Center.Y - 0.5f * exitBox.Height);
                    Rectangle exitDialogRectangle = new Rectangle(exitPanelOriginX, exitPanelOriginY,
                                                                  exitBox.Width, exitBox.Height);
                    
                    // Exit draws the overlay and box variants for the current mode, unlike the
                    // purchase prompt, which always uses the trial overlay.
                    if (Guide.IsTrialMode)
                    {
                       
                        spriteBatch.Draw(mainGUITrial, mainGUIObj.rectangle, Color.White);
                        spriteBatch.Draw(exitBoxTrial, exitDialogRectangle, Color.White);
                    }
                    else
                    {
                        
                        spriteBatch.Draw(mainGUIObj.texture, mainGUIObj.rectangle, Color.White);
                        spriteBatch.Draw(exitBox, exitDialogRectangle, Color.White);
                    }
                    break;
                    #endregion
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

        #region DrawFred
        /// <summary>
        /// Draws the Fred at index i using the frame its TextureIndex points to, stretched into its
        /// FredRectangle; ModColor is white for every Fred added here, so frames draw untinted.
        /// </summary>
        private void DrawFredExplosion(ref int i, params Texture2D[] fredTextureArray)
        {
            Fred fred = fredList[i];

            spriteBatch.Draw(fredTextureArray[fred.TextureIndex], fred.FredRectangle, fred.ModColor);
        }
        #endregion

        #region Fred Explosion Stuff
        /// <summary>
        /// Adds numberOfFreds independent entries at one position, each making its own random strip
        /// choice and playing its own cue; every caller here passes 1.
        /// </summary>
        private void AddFredExplosion(Vector2 clickPosition, int numberOfFreds, float maxAge, GameTime gameTime, string soundID, bool keepSize, params Texture2D[][] explosionArray)
        {
            for (int i = 0; i < numberOfFreds; i++)
                AddFredParticle(clickPosition, maxAge, gameTime, soundID, keepSize, explosionArray);
        }

        /// <summary>
        /// Builds one Fred in its starting state, plays its sound at once and appends it to
        /// fredList; maxAge is in milliseconds and is compared with the Fred's age in UpdateFred.
        /// </summary>
        private void AddFredParticle(Vector2 initialPosition, float maxAge, GameTime gameTime, string soundID, bool keepSize, params Texture2D[][] explosionArray)
        
        {
            // Create a new Fred.
            Fred fred = new Fred();

            // Initialize the Fred.
            fred.OrginalPosition = initialPosition;
            fred.Position = fred.OrginalPosition;
            // Birth time is total game time in milliseconds, the same clock that UpdateFred
            // subtracts it from.
            fred.BirthTime = (float)gameTime.TotalGameTime.TotalMilliseconds;
            fred.MaxAge = maxAge;
            fred.ModColor = Color.White;
            fred.TextureIndex = 0;
            // Next(0, 5) returns 0 to 4, so any of the five strips in each set can be chosen.
            // The cue name uses the same index, so each set needs cues ending in _0 through _4.
            fred.RandomAnimationIndex = explosionAnimationRandomizer.Next(0, 5);
            fred.AnimationStartTime = 0;
            fred.IsExploding = false;
            fred.IsDoneExploding = false;
            fred.Angle = MathHelper.ToRadians(randomizer.Next(360));
            // The strip comes from the set passed in, indexed by the random value, so every set
            // must hold at least five strips.
            fred.AnimationArray = explosionArray[fred.RandomAnimationIndex];
            // For example, soundIDB with index 2 gives the cue soundB_2.
            fred.ExplosionSound = string.Format(soundID + "_{0}", fred.RandomAnimationIndex);

            fred.Framecounter = 0;
            //Play Explosion Sound 
            FirecrackerSoundbank.PlayCue(fred.ExplosionSound);

            // With keepSize the rectangle takes the first frame's width and height at the spawn
            // point, and SpriteBatch scales every later frame into that same rectangle.
            if (keepSize)
            {
                fred.FredRectangle = new Rectangle((int)initialPosition.X, (int)initialPosition.Y, fred.AnimationArray[0].Width, fred.AnimationArray[0].Height);
            }
            else
            {
                 fred.FredRectangle = backgroundRectangle;
            }

            fredList.Add(fred);
        }

        /// <summary>
        /// Advances one frame every third call while exploding, and flags the Fred as done on the
        /// first call after the last frame is reached. For the 9-frame SetA_4 strip, 8 advances
        /// take 24 updates, the 25th sets IsDoneExploding, and UpdateFred removes the Fred on the
        /// 26th, about 430 ms at XNA's default 60 updates per second.
        /// </summary>
        private void AnimateFredParticles(ref Fred fred, params Texture2D[] fredTextureArray)
        {
            //Animate Explosion Frames
            if (fred.TextureIndex < fredTextureArray.Length - 1 && fred.IsExploding)
            {
                fred.Framecounter++;

                // Framecounter counts updates since the last frame change and is reset to 0 here,
                // so each frame is held for three updates.
                if (fred.Framecounter == 3)
                {
                    fred.TextureIndex++;
                    fred.Framecounter = 0;
                }
            }
            else if (fred.TextureIndex == fredTextureArray.Length - 1)
            {
                // IsExploding is cleared together with the done flag; UpdateFred reads only the
                // done flag when deciding on removal.
                fred.IsExploding = false;
                fred.IsDoneExploding = true;
            }
        }
        #endregion
    }
}
