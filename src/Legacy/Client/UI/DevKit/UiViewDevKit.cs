using Microsoft.Xna.Framework;
using BELRIRA.Core.Modes;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.DevKit;

/// <summary>
/// A UI to allow users to change and save ZOBs at runtime.
/// </summary>
internal class UiViewDevKit : AModeView<Modes.DevKit.ModeDevKit>
{
    /// <summary>
    /// The top menu UI.
    /// </summary>
    private TopMenu _Menu;

    /// <summary>
    /// The current subview.
    /// </summary>
    private AControl _Subview;

    /// <summary>
    /// The size of the subview area.
    /// </summary>
    internal Point SubViewArea => new(Width, Height - _Menu.Height);

    // Constructors
    // --------------------
    /// <summary>
    /// Creates a new UI instance.
    /// </summary>
    /// <param name="mode">The parent mode.</param>
    public UiViewDevKit(Modes.DevKit.ModeDevKit mode) : base(mode)
    {
        // Create the menu
        _Menu = ChildAdd(new TopMenu());

        // Add the primary page
        ChildAdd(2, _Menu.Height + 2, _Subview = new Label(240, 100, BELRIRA.Assets.Html.Build(BELRIRA.Assets.Html.SpanDefaultFff, "Note: saved changes will not persist between server reboots. This functionality awaits a future version!")));
    }

    // Methods
    // --------------------
    /// <summary>
    /// Adds a subview.
    /// </summary>
    /// <typeparam name="T">The type to expect.</typeparam>
    /// <param name="subview">The subview.</param>
    internal T AddSubView<T>(T subview) where T : AControl
    {
        _Subview?.Dispose();
        _Subview = subview;

        return ChildAdd(0, _Menu.Height, subview);
    }

    /// <summary>
    /// Sets up the top menu area.
    /// </summary>
    internal void SetupMenu(bool clear, params TopMenuElement[] menus)
    {
        // Have it clear the menu?
        if (clear)
        {
            // Add the additional options
            _Menu.ClearMenuElements();
            _Menu.AddMenuElements(
                new TopMenuElement("Mode", true, true, null)
                    .AddChild(new TopMenuElement("Maps", true, true,  () => { MenuModeMaps_OnClick(); }))
                    .AddChild(new TopMenuElement("Exit", true, true,  () => { MenuExit_OnClick(); }))
            );
        }

        // Add in item
        foreach (var menu in menus)
            _Menu.AddMenuElements(menu);
    }

    // Events
    // --------------------
    /// <summary>
    /// The editing maps option.
    /// </summary>
    private void MenuModeMaps_OnClick()
    {
        Mode.LoadSubmodeMaps();
    }

    /// <summary>
    /// The exit menu option.
    /// </summary>
    private void MenuExit_OnClick()
    {
        Mode.Exit();
    }
}
