namespace AngryBirdsRio
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using System;
    using Microsoft.Phone.Shell;

    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        GamePadState oldState;
        Fusion.Game fusionGame;
        Texture2D captureTexture;
        Color[] capturePixels;

        /// <summary>
        /// Constructor
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 480;
            graphics.IsFullScreen = true;
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
	    
            IsFixedTimeStep = false;

            Content.RootDirectory = "Content";

            Fusion.Game.RegisterComDll("AngryBirdsRio-native.dll");
            // Made here, as MonoGame raises OnActivated before Initialize runs.
            fusionGame = new Fusion.Game();

            PhoneApplicationService.Current.Activated += gameActivatedHandler;
            PhoneApplicationService.Current.Deactivated += OnDeactivated;
        }


        private bool m_activated = false;

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
	    
		oldState = GamePad.GetState(PlayerIndex.One);
        }


        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            captureTexture = new Texture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
            capturePixels = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
            string[] args = new[] { "", "config-mango.lua" };
            fusionGame.Initialize(args, new Fusion.GraphicsDeviceProxy(this.GraphicsDevice) { captureDelegate = CaptureBackBuffer });
        }

        /// <summary>
        /// Gives the player what the back buffer holds now, in one texture made before the
        /// player starts and reused by each capture.
        /// </summary>
        private Texture2D CaptureBackBuffer()
        {
            GraphicsDevice.GetBackBufferData(capturePixels);
            captureTexture.SetData(capturePixels);
            return captureTexture;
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
            UpdateInput();

	    // Game time is passed in seconds, so a 33 ms frame gives 0.033; both elapsed and total
	    // time are converted the same way.
	    fusionGame.Update(gameTime.ElapsedGameTime.TotalMilliseconds * 0.001, gameTime.TotalGameTime.TotalMilliseconds * 0.001);

            base.Update(gameTime);
        }

	private void UpdateInput()
	{
		GamePadState state = GamePad.GetState(PlayerIndex.One);
		            
    		// Windows Phone Back Button support.
		if (state.Buttons.Back == ButtonState.Pressed && oldState.Buttons.Back != ButtonState.Pressed)
		{
			// When the engine does not allow quitting, the press is passed on as a Back key so the
			// engine can handle it itself.
			if (fusionGame.SafeToQuit())
			{
				fusionGame.Quit();
                Exit();
		}
		else
		{
			fusionGame.SetKeyDown(Keys.Back, true);
		}
        }
		else if (oldState.Buttons.Back == ButtonState.Pressed)
	    	{
			fusionGame.SetKeyDown(Keys.Back, false);
		}

		// Saving this frame's state is what makes the press and release checks above work on the
		// next frame.
		oldState = state;
	}

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
	    // Nothing is drawn until activation has run, and nothing is drawn while deactivated, so
	    // the engine never draws while paused.
	    if(m_activated)
	    {
            fusionGame.Draw(gameTime.ElapsedGameTime.TotalMilliseconds * 0.001, gameTime.TotalGameTime.TotalMilliseconds * 0.001);
            base.Draw(gameTime);
	    }
        }

	/// <summary>
	/// Forwards the phone service's activation event into the same guarded path as the base class's
	/// own activation.
	/// </summary>
	private void gameActivatedHandler(object sender, ActivatedEventArgs args)
	{
		OnActivated(sender, args);
	}

	protected override void OnDeactivated( object sender, EventArgs args )
	{
		// The flag makes deactivate and activate strictly alternate, even if both the base class
		// and the phone service raise the event.
		if(m_activated)
		{
			fusionGame.deactivate();
			m_activated = false;
			base.OnDeactivated(sender, args);

		}
	}

	protected override void OnActivated( object sender, EventArgs args )
	{
		if(!m_activated)
		{
				fusionGame.activate();
				m_activated = true;
				base.OnActivated(sender, args);
		}
	}
    }
}
