/*
 * The root of the UI: the list of open controls that the modes add their views and windows to, in
 * the internal resolution's coordinates (ResolutionInternal.Current). An open control has no
 * parent, so its Position is a screen point. Each frame Update first hands this frame's input to
 * the controls: the topmost control under the mouse (among the modal ones while one is open)
 * becomes MouseOverControl and gets the mouse over, out, down, up, click and wheel calls (a release
 * goes to the pressed control, unless it is disposed, and to the control under the mouse); a press
 * over a control brings its window to the front and gives it the keyboard focus if it takes it;
 * a press outside the open modal controls closes those that close on outside clicks; keyboard
 * events go to KeyboardFocusControl, and an editable one (a text entry) takes the key presses
 * typed into it, so that no mode acts on them as well. While an input blocker is registered every
 * event of the frame is taken, so neither the controls nor the modes see it. Update then
 * initializes newly added controls, updates them, drops disposed ones and keeps the list ordered
 * by UILayer; Draw draws them in list order, then the pointer at the mouse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Core.Display;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Interfaces;

namespace BELRIRA.Core.UI
{
	internal class UserInterface
	{
		private readonly InputManager _Input;
		private readonly object _Lock = new object();
		private readonly List<object> _InputBlockers = new List<object>();
		private readonly AControl[] _MouseDownControls = new AControl[5];
		private AControl _KeyboardFocusControl;

		internal List<AControl> OpenControls { get; } = new List<AControl>();

		internal IPointer Pointer { get; set; }

		internal AControl MouseOverControl { get; private set; }

		internal int Width => ResolutionInternal.Current.X;

		internal int Height => ResolutionInternal.Current.Y;

		/// <summary>
		/// The mouse in the internal resolution's coordinates.
		/// </summary>
		internal Point UiMousePosition
		{
			get
			{
				Vector2 scale = ResolutionInternal.ScaleFactorInput;
				return new Point((int)(_Input.MousePosition.X * scale.X), (int)(_Input.MousePosition.Y * scale.Y));
			}
		}

		/// <summary>
		/// A disposed control loses the focus.
		/// </summary>
		internal AControl KeyboardFocusControl
		{
			get
			{
				if (_KeyboardFocusControl?.IsDisposed == true)
					_KeyboardFocusControl = null;
				return _KeyboardFocusControl;
			}
			set => _KeyboardFocusControl = value;
		}

		internal bool IsModalControlOpen
		{
			get { lock (_Lock) return OpenControls.Any(c => c.IsModal && !c.IsDisposed); }
		}

		internal UserInterface(InputManager input)
		{
			_Input = input;
		}

		internal T ChildAdd<T>(T control) where T : AControl
		{
			if (control == null) return null;
			lock (_Lock) OpenControls.Add(control);
			return control;
		}

		internal T ChildAdd<T>(int x, int y, T control) where T : AControl
		{
			if (control == null) return null;
			control.Position = new Point(x, y);
			return ChildAdd(control);
		}

		/// <summary>
		/// The first open control of the type or one derived from it; children are not searched.
		/// </summary>
		internal AControl GetControlByType(Type type)
		{
			lock (_Lock) return OpenControls.FirstOrDefault(c => !c.IsDisposed && type.IsInstanceOfType(c));
		}

		/// <summary>
		/// Open controls first, then each one's children depth first; localID, when given, must
		/// equal the control's ID.
		/// </summary>
		internal T GetControlOrChildMatchingThisType<T>(int? localID = null) where T : AControl
		{
			foreach (AControl c in Snapshot())
			{
				if (c.IsDisposed) continue;
				if (c is T t && (localID == null || c.ID == localID)) return t;
				T child = c.ChildGet<T>(localID);
				if (child != null) return child;
			}
			return null;
		}

		internal void RemoveControl<T>() where T : AControl
		{
			foreach (AControl c in Snapshot())
				if (c is T) c.Dispose();
		}

		/// <summary>
		/// Closes every open control but those that remain when the interface is reset, or all of
		/// them with disposeAll.
		/// </summary>
		internal void Reset(bool disposeAll)
		{
			foreach (AControl c in Snapshot())
				if (disposeAll || !c.WillRemainWhenUserInterfaceIsReset) c.Dispose();
		}

		internal void AddInputBlocker(object inputBlocker)
		{
			lock (_Lock) _InputBlockers.Add(inputBlocker);
		}

		internal void RemoveInputBlocker(object inputBlocker)
		{
			lock (_Lock) _InputBlockers.Remove(inputBlocker);
		}

		/// <summary>
		/// A stable sort: controls of one layer keep their order.
		/// </summary>
		internal void OrderControlsBasedOnUILayerMetaData(List<AControl> children)
		{
			for (int i = 1; i < children.Count; i++)
			{
				if (children[i].Layer < children[i - 1].Layer)
				{
					List<AControl> ordered = children.OrderBy(c => c.Layer).ToList();
					children.Clear();
					children.AddRange(ordered);
					return;
				}
			}
		}

		internal void Update(double totalSeconds, double frameSeconds)
		{
			HandleInput();

			foreach (AControl c in Snapshot())
			{
				if (c.IsDisposed) continue;
				if (!c.IsInitialized)
				{
					c.Initialize();
					if (KeyboardFocusControl == null && c.HandlesKeyboardFocus)
						KeyboardFocusControl = c.FindControlThatAcceptsKeyboardFocus();
				}
				c.Update(totalSeconds, frameSeconds);
			}

			lock (_Lock)
			{
				OpenControls.RemoveAll(c => c.IsDisposed);
				OrderControlsBasedOnUILayerMetaData(OpenControls);
			}
		}

		internal void Draw(IUIDisplayBatch batch, double totalSeconds)
		{
			foreach (AControl c in Snapshot())
			{
				if (!c.IsInitialized || c.IsDisposed || !c.IsVisible) continue;
				c.DrawBefore(batch, c.Position, totalSeconds);
				c.Draw(batch, c.Position, totalSeconds);
			}

			Pointer?.Draw(batch, UiMousePosition.ToVector2(), ResolutionInternal.ScaleFactorInput);
		}

		private AControl[] Snapshot()
		{
			lock (_Lock) return OpenControls.ToArray();
		}

		private void HandleInput()
		{
			bool isBlocked;
			lock (_Lock) isBlocked = _InputBlockers.Count > 0;
			if (isBlocked)
			{
				_Input.KeyboardEvents.ForEach(e => e.Handled = true);
				_Input.MouseEvents.ForEach(e => e.Handled = true);
				return;
			}

			Point position = UiMousePosition;
			AControl over = GetMouseOverControl(position);
			AControl last = MouseOverControl;
			if (last != null && last != over && (last.MouseOverHandoffID == 0 || last.MouseOverHandoffID != over?.MouseOverHandoffID))
				last.InvokeMouseOut(position);
			MouseOverControl = over;
			over?.InvokeMouseOver(position);

			foreach (InputEventMouse e in _Input.MouseEvents)
			{
				if (e.EventType == MouseEvent.WheelScroll)
				{
					over?.InvokeMouseWheelScroll(e.WheelValue);
				}
				else if (e.EventType == MouseEvent.Down)
				{
					if (over == null)
					{
						CloseModalsOnOutsideClick();
						continue;
					}
					_MouseDownControls[(int)e.Button] = over;
					over.InvokeMouseDown(position, e.Button);
					if (over.HandlesKeyboardFocus)
						KeyboardFocusControl = over.FindControlThatAcceptsKeyboardFocus();
					BringToFront(over);
				}
				else if (e.EventType == MouseEvent.Up)
				{
					AControl down = _MouseDownControls[(int)e.Button];
					_MouseDownControls[(int)e.Button] = null;
					if (down == null) continue;
					// The pressed control hears the release that ends its press (a slider's drag) unless it is gone, as
					// the icon of an item picked up is; a control under the pointer that was not pressed hears it too, as a drop target.
					if (!down.IsDisposed)
						down.InvokeMouseUp(position, e.Button);
					if (over != null && over != down)
						over.InvokeMouseUp(position, e.Button);
					else if (down == over)
						over.InvokeMouseClick(position, e.Button);
				}
			}

			AControl focus = KeyboardFocusControl;
			if (focus == null) return;
			foreach (InputEventKeyboard e in _Input.KeyboardEvents)
			{
				if (e.Handled) continue;
				if (e.EventType == KeyboardEvent.Press)
				{
					focus.InvokeKeyboardEventPress(e);
					if (focus.IsEditable) e.Handled = true;
				}
				else if (e.EventType == KeyboardEvent.Down)
					focus.InvokeKeyboardEventDown(e);
			}
		}

		/// <summary>
		/// The deepest control taking mouse input under the point, in the topmost open control
		/// that has one; only modal controls count while one is open.
		/// </summary>
		private AControl GetMouseOverControl(Point position)
		{
			AControl[] open = Snapshot();
			bool modalOnly = IsModalControlOpen;
			var hits = new List<AControl>();
			for (int i = open.Length - 1; i >= 0; i--)
			{
				AControl c = open[i];
				if (c.IsDisposed || !c.IsInitialized || !c.IsVisible || (modalOnly && !c.IsModal)) continue;
				if (c.HitTest(hits, position, false))
					return hits[0];
			}
			return null;
		}

		private void CloseModalsOnOutsideClick()
		{
			foreach (AControl c in Snapshot())
				if (c.IsModal && c.WillCloseOnOutsideClicksIfModal) c.Dispose();
		}

		private void BringToFront(AControl control)
		{
			while (control.Parent != null) control = control.Parent;
			if (!control.WillReorderOnMouseDown) return;
			lock (_Lock)
			{
				if (OpenControls.Remove(control))
					OpenControls.Add(control);
			}
		}
	}
}
