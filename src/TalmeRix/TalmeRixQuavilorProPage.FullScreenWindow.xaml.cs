/*
 * Opens a second, full-screen window for this MAUI page on Windows. The enter-fullscreen click
 * handler finds the native handle of the first MAUI window, moves and resizes that window, then
 * calls OpenFullScreenWindow. OpenFullScreenWindow creates the full-screen AppWindow only once,
 * sizing it from the shared display resolution in GlobalClassContext, and hands the MAUI window
 * the page's drawable and the new AppWindow. A size-change handler writes the full-screen window's
 * client size back into that shared resolution. AppWindowManager keeps MAUI windows in a
 * dictionary keyed by string and activates a window only when its key is first added.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Dynamic;
using static TalmeRix.GlobalClassContext;
using System.Numerics;
using WinRT;
using Microsoft.Maui.Platform;

namespace TalmeRix;


public partial class TalmeRixQuavilorProPage : ContentPage
{
	/// <summary>
	/// Flipped on every click, whether or not a window handle was found.
	/// </summary>
	bool bFullscreen = false;
	FullscreenPage fullscreenPage = new();
	/// <summary>
	/// Created lazily by OpenFullScreenWindow and then reused, so later clicks show this window
	/// instead of making another.
	/// </summary>
	AppWindow FullScreenWindow = null;
	private IntPtr windowHandle;
	ExecuteOnceDuringInitEvent loadedEvent = new();
	public TalmeRixQuavilorProPage()
	{
		InitializeComponent();
		Loaded += async (sender, e) =>
		{
			if (loadedEvent.ExecuteEventSynchronously() == ReturnStatus.hasAlreadyExecuted)
				return;
		};
	}
  public void OnEnterFullscreenClicked(object sender, EventArgs e)
  {
		IntPtr hwnd = IntPtr.Zero;
		var thisMauiWindow =MainPageController.GetFirstMauiWindow();
		if (FullScreenWindow != null)
		{
			FullScreenWindow.Show();
		}
		if (thisMauiWindow != null)
		{
			// The WinUI Window cast is needed to get the HWND that AppWindow lookup requires.
			var nativeWindow = (Microsoft.UI.Xaml.Window)thisMauiWindow;
			hwnd = WinRT.Interop.WindowNative.GetWindowHandle(nativeWindow);
		}
		if (hwnd != IntPtr.Zero)
		{
			windowHandle = hwnd;

			var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hwnd);
			Microsoft.UI.Windowing.AppWindow m_AppWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);

			m_AppWindow.Resize(new Windows.Graphics.SizeInt32(1100, 1100));
			// Keeps the 1100x1100 size and places the top-left corner at screen point (800, 800).
			m_AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(800, 800, 1100, 1100));

			OpenFullScreenWindow(hwnd);
		}
		else
		{
			Debug.WriteLine("Could not locate hwnd value");
		}
		bFullscreen = !bFullscreen;
		
	}

public void OpenFullScreenWindow(IntPtr hwnd)
{
	try
	{
				// With no recorded resolution, no full-screen window is created.
				var computerRenderingAndDisplayDevice = GlobalClassContext.FirstDisplayResolutionAppWillUse;
				if (computerRenderingAndDisplayDevice == null)
					return;
              
		if (FullScreenWindow == null)
		{
					FullScreenWindow = AppWindow.Create();
			FullScreenWindow.SetPresenter(Microsoft.UI.Windowing.AppWindowPresenterKind.FullScreen);
			var mauiwindow = MainPageController.GetFirstMauiWindow();
			mauiwindow.AttachedCanvasDrawable = fullscreenPage.fullScreenDrawable;
			mauiwindow.AttachedMauiUIInvalidationController = FullScreenWindow;
			FullScreenWindow.TitleBar.BackgroundColor = Microsoft.UI.Colors.Blue;
					double x = GlobalClassContext.FirstDisplayResolutionAppWillUse.x;
					double y = GlobalClassContext.FirstDisplayResolutionAppWillUse.y;
					// For example, x = 1920 and y = 1080 gives the rectangle (0, 0, 1920, 1080);
					// fractions are dropped by the int casts.
					FullScreenWindow.MoveAndResize(new RectInt32(0, 0, (int)x, (int)y));
					FullScreenWindow.ShowOnceReadyToPresent();

        // This is registered inside the null check, so only one handler is attached.
        FullScreenWindow.Changed += (sender, e) =>
				{
					if (e.DidSizeChange)
					{
						int width = FullScreenWindow.ClientSize.Width;
						int height = FullScreenWindow.ClientSize.Height;
						GlobalClassContext.FirstDisplayResolutionAppWillUse.x = (uint)width;
						GlobalClassContext.FirstDisplayResolutionAppWillUse.y = (uint)height;
					}
				};

		}
    }
    catch (MethodAccessException e)
    {
		// Each catch logs and returns, so any window assigned before the throw stays in
		// FullScreenWindow.
		GlobalClassContext.GlobalLoggingSession.LogException(e);
		return;
    }
    catch (ObjectDisposedException e)
    {
				GlobalClassContext.GlobalLoggingSession.LogException(e);
				return;
    }
    catch (System.AccessViolationException accessViolation)
    {
				GlobalClassContext.GlobalLoggingSession.LogException(accessViolation);
				return;
    }
    catch(System.Exception Exception)
    {
				GlobalClassContext.GlobalLoggingSession.LogException(Exception);
				return;
			}
}
}
public class AppWindowManager
{
    
    /// <summary>
    /// Keys are unique, and the first window registered under a key is kept.
    /// </summary>
    private Dictionary<string, Microsoft.Maui.Controls.Window> _windows = new ();

    public void ShowWindow(string uniqueIdentifier, Microsoft.Maui.Controls.Window window)
    {
        
        // Check if window with given identifier already exists
        if (_windows.TryGetValue(uniqueIdentifier, out var existingWindow))
            return;

        // Add new window to dictionary and show it
        _windows[uniqueIdentifier] = window;
        window.Activate();
    }

    public void HideWindow(string uniqueIdentifier)
    {
    }

    public void UnregisterWindow(string uniqueIdentifier)
    {
        // Removing an unknown identifier does nothing.
        if (_windows.ContainsKey(uniqueIdentifier))
        {
            _windows.Remove(uniqueIdentifier);
        }
    }
}
