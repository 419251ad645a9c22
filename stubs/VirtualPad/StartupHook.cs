// Stand-in for a gamepad: these machines have no controller. Loaded into the game's own process
// with DOTNET_STARTUP_HOOKS, it attaches one SDL virtual game controller to the same libSDL2 that
// MonoGame opens, so MonoGame's real GamePad reads it on PlayerIndex.One. Each line on standard
// input names a button (a, b, x, y, back, start) that is pressed for about 150 ms.

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

public static class StartupHook
{
    const uint SDL_INIT_JOYSTICK = 0x200;

    // The buttons of a virtual game controller whose button_mask is 0x7F, in SDL's order.
    static readonly string[] buttonNames = { "a", "b", "x", "y", "back", "guide", "start" };

    static IntPtr sdl;
    static IntPtr joystick;

    // SDL_VirtualJoystickDesc, version 1, with no callbacks.
    [StructLayout(LayoutKind.Sequential)]
    struct VirtualJoystickDesc
    {
        public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
        public uint button_mask, axis_mask;
        public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
    }

    public static void Initialize()
    {
        Attach();
        new Thread(ReadButtons) { IsBackground = true }.Start();
    }

    static void ReadButtons()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string name = line.Trim().ToLowerInvariant();
            if (name != "guide" && Array.IndexOf(buttonNames, name) >= 0)
            {
                // The game reads the pad only after its event pump has taken a change in, which
                // does not happen while it loads, so the 150 ms start from there, and the next
                // press waits for the release to be seen.
                SetButton(name, true);
                WaitUntilSeen(name, true);
                Thread.Sleep(150);
                SetButton(name, false);
                WaitUntilSeen(name, false);
            }
        }
    }

    /// <summary>
    /// Starts SDL's joysticks and attaches the virtual game controller. SDL_Quit detaches it, so
    /// each new game needs this again.
    /// </summary>
    public static unsafe void Attach()
    {
        if (sdl == IntPtr.Zero)
        {
            string bundled = Path.Combine(AppContext.BaseDirectory, "runtimes", "linux-x64", "native", "libSDL2-2.0.so.0");
            if (!File.Exists(bundled) || !NativeLibrary.TryLoad(bundled, out sdl))
            {
                sdl = NativeLibrary.Load("libSDL2-2.0.so.0");
            }
        }

        var init = (delegate* unmanaged<uint, int>)NativeLibrary.GetExport(sdl, "SDL_Init");
        var attach = (delegate* unmanaged<VirtualJoystickDesc*, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtualEx");
        var open = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(sdl, "SDL_JoystickOpen");

        if (init(SDL_INIT_JOYSTICK) != 0)
        {
            throw new InvalidOperationException("SDL_Init(SDL_INIT_JOYSTICK) failed");
        }
        var desc = new VirtualJoystickDesc
        {
            version = 1,
            type = 1,
            nbuttons = (ushort)buttonNames.Length,
            button_mask = 0x7F,
            name = Marshal.StringToHGlobalAnsi("Virtual Pad")
        };
        joystick = open(attach(&desc));
    }

    /// <summary>
    /// Holds a button down or lets it go. The game sees the change after SDL's next event pump.
    /// </summary>
    public static unsafe void SetButton(string name, bool pressed)
    {
        var set = (delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton");
        set(joystick, Array.IndexOf(buttonNames, name), pressed ? (byte)1 : (byte)0);
    }

    static unsafe void WaitUntilSeen(string name, bool pressed)
    {
        var get = (delegate* unmanaged<IntPtr, int, byte>)NativeLibrary.GetExport(sdl, "SDL_JoystickGetButton");
        while ((get(joystick, Array.IndexOf(buttonNames, name)) == 1) != pressed)
        {
            Thread.Sleep(10);
        }
    }
}
