using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FirecrackerHD.Tests
{
    /// <summary>
    /// Runs a real Game1 in its own loop, as Program does, and plays a script in it one step an
    /// update: the stand-in pad presses buttons and the steps look at what the game did.
    /// </summary>
    class GameRun : DrawableGameComponent
    {
        // MonoGame binds its UI thread once, so every game runs on this one thread.
        static readonly BlockingCollection<Action> gameThread = StartGameThread();

        readonly Queue<Func<bool>> steps = new Queue<Func<bool>>();
        Action<Color[]> onDraw;
        int updates;

        public bool Finished;
        public readonly StringWriter Output = new StringWriter();

        GameRun(Game1 game)
            : base(game)
        {
        }

        static BlockingCollection<Action> StartGameThread()
        {
            var work = new BlockingCollection<Action>();
            new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            return work;
        }

        /// <summary>
        /// Plays the script in a new game, unpaid and with nobody signed in unless the script
        /// says otherwise, until the script ends or the game does.
        /// </summary>
        public static GameRun Play(Action<GameRun> script)
        {
            GameRun run = null;
            Exception error = null;
            var done = new ManualResetEventSlim();
            gameThread.Add(() =>
            {
                var console = Console.Out;
                try
                {
                    // MonoGame keeps two things of a game it has disposed: its sound, shut down but
                    // remembered as started, and its GL context, to delete after SDL has closed.
                    typeof(SoundEffect).GetField("_systemState", Fields).SetValue(null, 0);
                    ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", Fields).GetValue(null)).Clear();
                    Guide.IsTrialMode = true;
                    Array.Clear(Gamer.SignedInGamers.gamers);
                    StartupHook.Attach();
                    using (var game = new Game1())
                    {
                        run = new GameRun(game);
                        game.Components.Add(run);
                        script(run);
                        Console.SetOut(run.Output);
                        game.Run();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                Console.SetOut(console);
                done.Set();
            });
            done.Wait();
            if (error != null)
            {
                ExceptionDispatchInfo.Throw(error);
            }
            return run;
        }

        #region Steps
        public void Do(Action action)
        {
            steps.Enqueue(() => { action(); return true; });
        }

        public void Until(Func<bool> condition)
        {
            steps.Enqueue(condition);
        }

        public void Wait(int count)
        {
            int n = 0;
            steps.Enqueue(() => ++n >= count);
        }

        // A change of the pad reaches the game at SDL's next event pump, so each waits until the
        // game has read it.
        public void Hold(params string[] buttons)
        {
            Do(() => { foreach (var button in buttons) StartupHook.SetButton(button, true); });
            Until(() => buttons.All(IsDown));
        }

        public void Release(params string[] buttons)
        {
            Do(() => { foreach (var button in buttons) StartupHook.SetButton(button, false); });
            Until(() => !buttons.Any(IsDown));
        }

        public void Press(string button)
        {
            Hold(button);
            Release(button);
        }

        /// <summary>
        /// Checks the back buffer that the next Draw leaves, through pixel(x, y).
        /// </summary>
        public void Screen(Action<Func<int, int, Color>> check)
        {
            Color[] pixels = null;
            Do(() => onDraw = drawn => pixels = drawn);
            Until(() => pixels != null);
            Do(() => check((x, y) => pixels[y * 1280 + x]));
        }

        static bool IsDown(string button)
        {
            return GamePad.GetState(PlayerIndex.One).IsButtonDown(Enum.Parse<Buttons>(button, true));
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            if (++updates > 3000)
            {
                throw new TimeoutException("The script did not finish.");
            }
            while (steps.Count > 0 && steps.Peek()())
            {
                steps.Dequeue();
            }
            if (steps.Count == 0 && !Finished)
            {
                Finished = true;
                Game.Exit();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (onDraw != null)
            {
                var pixels = new Color[1280 * 720];
                GraphicsDevice.GetBackBufferData(pixels);
                // Game1 clears to opaque black, so a clear corner means the window was not up yet.
                if (pixels[0].A != 0)
                {
                    onDraw(pixels);
                    onDraw = null;
                }
            }
        }

        #region The game's own fields
        const BindingFlags Fields = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public T Get<T>(string field)
        {
            return (T)typeof(Game1).GetField(field, Fields).GetValue(Game);
        }

        public void Set(string field, object value)
        {
            typeof(Game1).GetField(field, Fields).SetValue(Game, value);
        }

        public T Call<T>(string method, params object[] arguments)
        {
            return (T)typeof(Game1).GetMethod(method, Fields).Invoke(Game, arguments);
        }

        public Game1.GameState State { get { return Get<Game1.GameState>("state"); } }

        public List<Fred> Freds { get { return Get<List<Fred>>("fredList"); } }

        public GameObject Panel { get { return Get<GameObject>("mainGUIObj"); } }

        /// <summary>
        /// The centre pixel of a texture, which for the flat placeholders is all of it.
        /// </summary>
        public static Color Colour(Texture2D texture)
        {
            var pixel = new Color[1];
            texture.GetData(0, new Rectangle(texture.Width / 2, texture.Height / 2, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        public Color Colour(string field)
        {
            return Colour(Get<Texture2D>(field));
        }
        #endregion
    }

    /// <summary>
    /// A Random whose Next(min, max) gives the listed values in turn, each kept below max.
    /// </summary>
    class Picks : Random
    {
        readonly int[] values;
        int next;

        public Picks(params int[] values)
        {
            this.values = values;
        }

        public override int Next(int minValue, int maxValue)
        {
            return Math.Min(values[next++ % values.Length], maxValue - 1);
        }
    }
}
