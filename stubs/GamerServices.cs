// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices: the console's sign-in and
// marketplace services, which MonoGame does not have and which cannot be had here. It holds
// only the members the game calls, and it answers unpaid: the game is in trial mode and nobody
// is signed in, unless a test's own call (the internal members below) says otherwise. The guide
// only writes a line naming the call: nobody signs in and no purchase ever completes.

using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Closes the guide on each update, after whatever opened it has run.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.IsVisible = false;
            base.Update(gameTime);
        }
    }

    public static class Guide
    {
        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible { get; internal set; }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Guide.ShowSignIn");
            IsVisible = true;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide.ShowMarketplace " + player);
            IsVisible = true;
        }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; internal set; }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public class SignedInGamerCollection
    {
        // One slot for each PlayerIndex, and null where nobody is signed in.
        internal readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }
    }
}
