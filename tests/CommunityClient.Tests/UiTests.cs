/*
 * The UI rules the screens rest on: the keyboard focus and its tab order, a button's click running
 * its handler (and a disabled one taking no clicks), a checkbox's value flipping on a click, and a
 * message box's buttons closing it and calling back. Controls are driven through AControl's own
 * input calls; text is laid out with a fixed-size test font, as no graphics device is needed.
 */
using System;
using System.Collections.Generic;
using BELRIRA;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Interfaces;
using Microsoft.Xna.Framework;
using Xunit;

namespace CommunityClient.Tests
{
	public class UiTests
	{
		/// <summary>
		/// A 10x10 control that takes keyboard focus; it is used to test the tab order.
		/// </summary>
		private class Focusable : AControl
		{
			internal Focusable() { Size = new Point(10, 10); HandlesKeyboardFocus = true; }
		}

		/// <summary>
		/// A 5x8 glyph with no texture, enough for text to be laid out.
		/// </summary>
		private class TestGlyph : ICharacter
		{
			public int Height { get; set; } = 8;
			public int Width { get; set; } = 5;
			public int ExtraWidth { get; set; }
			public int YOffset() => 0;
			public int XOffset(bool isItalic) => 0;
			public void GetUV(bool isBold, bool isItalic, bool isOutlined, bool isUnderlined, out BelriraTexture t, out Vector2 size, out Vector4 uv)
			{
				t = null;
				size = new Vector2(Width, Height);
				uv = Vector4.Zero;
			}
		}

		/// <summary>
		/// Serves itself as every IFont it is asked for, whatever the path, so any font lookup
		/// succeeds.
		/// </summary>
		internal class TestFonts : IAssetProvider, IFont
		{
			private readonly TestGlyph _Glyph = new TestGlyph();
			public Type[] TypesProvided => new[] { typeof(IFont) };
			public void Initialize() { }
			public bool TryGetAsset<T>(string path, out T asset) where T : class { asset = this as T; return true; }
			public IEnumerable<T> GetAll<T>() where T : class { yield return this as T; }
			public int Baseline => 7;
			public int Height => 8;
			public int LineHeight => 10;
			public ICharacter GetCharacter(char ch) => _Glyph;
			public bool HasBuiltInOutline => false;
			public string EffectName => "sprite";
			public bool AlwaysAlphaBlend => false;
		}

		private readonly UserInterface _Ui;

		public UiTests()
		{
			// Each test registers a fresh UserInterface, and the focus and open-control checks
			// read from it.
			_Ui = CoreBusServices.Register(new UserInterface(new InputManager()), true);
			CoreBusAssets.Register(new TestFonts());
		}

		[Fact]
		public void FocusGoesToTheFirstControlThatTakesItAndTabSkipsTheOthersAndWraps()
		{
			var parent = new Frame(100, 100);
			Focusable first = parent.ChildAdd(new Focusable());
			// The frame does not take focus and the disabled control is skipped, so tabbing from
			// first lands on last.
			parent.ChildAdd(new Frame(10, 10));
			Focusable disabled = parent.ChildAdd(new Focusable());
			Focusable last = parent.ChildAdd(new Focusable());
			disabled.IsEnabled = false;
			parent.Initialize();

			Assert.Same(first, _Ui.KeyboardFocusControl);
			parent.KeyboardTabToNextFocus(first);
			Assert.Same(last, _Ui.KeyboardFocusControl);
			// Tabbing from the last control wraps to the first, and a reverse tab from the first
			// wraps to the last.
			parent.KeyboardTabToNextFocus(last);
			Assert.Same(first, _Ui.KeyboardFocusControl);
			parent.KeyboardTabToNextFocus(first, reverse: true);
			Assert.Same(last, _Ui.KeyboardFocusControl);
		}

		[Fact]
		public void AButtonClickRunsItsHandlerAndADisabledButtonIsNotHit()
		{
			var clicked = new List<AControl>();
			var button = new Button(40, 12, "OK", c => clicked.Add(c));
			button.Initialize();

			// A right click does not run the handler; only a left click does.
			button.InvokeMouseClick(new Point(5, 5), MouseButton.Right);
			Assert.Empty(clicked);
			button.InvokeMouseClick(new Point(5, 5), MouseButton.Left);
			Assert.Equal(new AControl[] { button }, clicked);

			// Disabling the button makes its hit test fail at the same point.
			Assert.True(button.HitTest(new List<AControl>(), new Point(5, 5), false));
			button.IsEnabled = false;
			Assert.False(button.HitTest(new List<AControl>(), new Point(5, 5), false));
		}

		[Fact]
		public void ACheckboxClickFlipsItsValueBeforeTheClickHandlersRun()
		{
			var box = new Checkbox(10, 10);
			bool seenByClick = false;
			int changes = 0;
			// The click handler reads Value, which shows that the value has already flipped before
			// the handlers run.
			box.SubscribeToMouseClickLMB(c => seenByClick = ((Checkbox)c).Value);
			box.SubscribeToOnValueChanged(c => changes++);
			box.Initialize();

			box.InvokeMouseClick(new Point(5, 5), MouseButton.Left);
			Assert.True(box.Value);
			Assert.True(seenByClick);
			box.InvokeMouseClick(new Point(5, 5), MouseButton.Left);
			Assert.False(box.Value);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void AMsgboxButtonClosesTheBoxAndThenCallsItsAction()
		{
			AMsgbox chosen = null;
			int count = -1;
			// MsgBoxDisplay receives the number of open message boxes: 1 once the box is shown,
			// and 0 after it closes.
			EventSink.MsgBoxDisplay = n => count = n;
			AMsgbox box = Msgbox.Show("Leave?", new MsgboxBtnDef("Yes", b => chosen = b), new MsgboxBtnDef("No"));
			box.Initialize();

			Assert.Contains(box, _Ui.OpenControls);
			Assert.Equal(1, count);
			// The first button is Yes, as the chosen check below shows.
			Button yes = box.ChildGet<Button>();
			yes.InvokeMouseClick(new Point(yes.ScreenX + 1, yes.ScreenY + 1), MouseButton.Left);

			// The callback gets the box itself, and the box is already disposed by the time the
			// test checks it.
			Assert.Same(box, chosen);
			Assert.True(box.IsDisposed);
			Assert.Equal(0, count);
		}
	}
}
