/*
 * Renders a street scene into a 320x200 off-screen target before each frame, stretches that target
 * over the whole screen, and maps the pointer back onto the 320x200 grid to find which place it is
 * over. Initialize hooks BeforeDraw and builds a hidden backdrop with optional animation children.
 * Dispose unhooks BeforeDraw and frees the target. MouseOver records the hovered place and shows a
 * caption label for it, and MouseClick passes that recorded place to the callback given at
 * construction. _AllowModeSwitch stops further clicks once a place has been accepted, and the exit
 * sign asks for confirmation first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Display;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.OriginalGame;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Legacy.Client.UI.Social;
using BELRIRA.Legacy.Client.UI.Social.TavernChat;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Packets.Admin;

namespace BELRIRA.Legacy.Client.UI.Views
{
	internal class UiViewStreetYs : UiAScreen
	{
		private readonly Action<EGameMode> _OnSelectPlace;
		/// <summary>
		/// Cleared as soon as a place is chosen, so repeated clicks cannot invoke the callback
		/// twice. Only the "No" answer on the exit prompt sets it back to true.
		/// </summary>
		private bool _AllowModeSwitch = true;
		private AControl _Backdrop;
		/// <summary>
		/// Set by the last MouseOver and NotInWorld when nothing is hovered. MouseClick acts on
		/// this value, not on the click coordinates.
		/// </summary>
		private EGameMode _MouseOverPlace;
		private Label _MouseOverPlaceLabel;
		/// <summary>
		/// Created on the first BeforeDraw, so Draw shows nothing until that has run once.
		/// </summary>
		private RenderTarget2D _RenderTarget;

		internal override bool IsHiRes => true;

		protected virtual bool ConvertHiResToLoResClickAreas => true;

		internal override bool HandlesMouseInput => true;

		/// <summary>
		/// The click areas are in 320x200 backdrop coordinates whenever
		/// ConvertHiResToLoResClickAreas is true.
		/// </summary>
		protected virtual Rectangle ClickAreaKeep => new Rectangle(0, 84, 68, 40);

		protected virtual Rectangle ClickAreaExit => new Rectangle(8, 158, 26, 30);

		protected virtual Rectangle ClickAreaDungeonEntranceTop => new Rectangle(122, 36, 32, 12);

		protected virtual Rectangle ClickAreaDungeonEntranceBottom => new Rectangle(132, 68, 32, 16);

		protected virtual Rectangle ClickAreaTavern => new Rectangle(190, 95, 80, 60);

		protected virtual Point AnimationsOffset => new Point(0, 0);

		internal UiViewStreetYs(Action<EGameMode> selectPlace)
		{
			_OnSelectPlace = selectPlace;
		}

		internal override void Initialize()
		{
			EventSink.BeforeDraw += BeforeDraw;
			base.Initialize();

			var image = BelriraTexture.FromFile(GameSafe.TexturePath("Textures\\Images\\0000.png"));

			// Kept invisible so the normal control draw pass skips it. Only BeforeDraw shows it,
			// and only while it renders into the target.
			_Backdrop = new IconInput(image.LocalWidth, image.LocalHeight, image)
			{
				IsVisible = false
			};
			_Backdrop.Initialize();

			// Animations:
			if (Settings.AnimationOn)
			{
				// Looks up animation sequences 88 to 95 and skips any the provider returns as
				// null.
				for (var i = 0; i < 8; i++)
				{
					QuarizaAnimationData animData = CoreBusServices.Get<QuarizaAssetProvider>().GetAnimSequence(i + 88);

					if (null != animData)
					{
						_Backdrop.ChildAdd(AnimationsOffset.X + animData.X, AnimationsOffset.Y + animData.Y,
							new UiTextureSequence(animData, 8, true));
					}
				}
			}

			CoreBusServices.Get<UiPointerController>().ShowPickedupItemOnThisGameMode = false;

			CoreBusServices.Get<ClientState>(false)?.ClearTarget();
		}

		internal override void Dispose()
		{
			EventSink.BeforeDraw -= BeforeDraw;
			_RenderTarget?.Dispose();

			base.Dispose();
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);

			_Backdrop.Update(totalSeconds, frameSeconds);
		}

		private void BeforeDraw(DisplayBatch batch, double totalSeconds)
		{
			// Create target if it doesn't exist
			if (null == _RenderTarget)
			{
				// Made at the backdrop's 320x200 size, so the backdrop fills it at Point.Zero with
				// no scaling.
				_RenderTarget = batch.GetNewRenderTarget(320, 200);
			}

			// Render lo-res
			batch.SetRenderTarget(_RenderTarget);

			_Backdrop.IsVisible = true;
			_Backdrop.Draw(batch, Point.Zero, totalSeconds); // _Backdrop size is 320, 200 = _RenderTarget size
			_Backdrop.IsVisible = false;

			var projection = Projections.AtResolution(new Point(320, 200));
			// Flushes the batch with a 320x200 projection, so backdrop coordinates map one to one
			// onto the target's pixels.
			batch.End(projection, Matrix.Identity, Matrix.Identity);

			// Switches back to the default target so later drawing goes to the screen.
			batch.SetRenderTarget(null);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			// Hi-Res
			if (null != _RenderTarget)
			{
				// Get high-res by drawing to large sized quad
				Point size = new Point(Width, Height);
				// The 0..1 texture coordinates stretch the whole low-res target over Width x
				// Height, which gives the screen-sized picture.
				batch.DrawSpriteTexture2D(
					"sprite", _RenderTarget,
					new Vector3(position.X, position.Y, 0),
					new Vector2(size.X, size.Y),
					new Vector4(0, 0, 1, 1),
					Color.White,
					Vector4.Zero
				);
			}

			base.Draw(batch, position, totalSeconds);
		}

		protected override void MouseOver(int x, int y)
		{
			base.MouseOver(x, y);

			if (ConvertHiResToLoResClickAreas)
			{
				// Scales screen coordinates down to the backdrop grid, e.g. Width 640 turns x 320
				// into 160.
				x = (int)(x * (320f / Width));
				y = (int)(y * (200f / Height));
			}

			// Areas are tested in this order and the first one containing the point wins.
			if (ClickAreaKeep.Contains(x, y))
			{
				SetMouseOverPlace(EGameMode.InKeep, "Guild Hall", ClickAreaKeep);
			}
			else if (ClickAreaDungeonEntranceTop.Contains(x, y))
			{
				SetMouseOverPlace(EGameMode.InDungeon, "Upper Entrance", ClickAreaDungeonEntranceTop);
			}
			else if (ClickAreaDungeonEntranceBottom.Contains(x, y))
			{
				SetMouseOverPlace(EGameMode.InDungeonLower_ClientOnly, "Lower Entrance", ClickAreaDungeonEntranceBottom);
			}
			else if (ClickAreaTavern.Contains(x, y))
			{
				SetMouseOverPlace(EGameMode.InTavern, "The Tavern", ClickAreaTavern);
			}
			else if (ClickAreaExit.Contains(x, y))
			{
				SetMouseOverPlace(EGameMode.ExitSign, "Exit to<br/>Gallery", ClickAreaExit);
			}
			else
			{
				// The pointer is over no area, so the hover state and any caption are cleared.
				_MouseOverPlace = EGameMode.NotInWorld;
				_MouseOverPlaceLabel?.Dispose();
				_MouseOverPlaceLabel = null;
			}
		}

		protected override void MouseOut(int x, int y)
		{
			base.MouseOut(x, y);

			_MouseOverPlace = EGameMode.NotInWorld;
			_MouseOverPlaceLabel?.Dispose();
			_MouseOverPlaceLabel = null;
		}

		private void SetMouseOverPlace(EGameMode place, string caption, Rectangle area)
		{
			// Returns early so the label is not rebuilt on every mouse move inside the same area.
			if (_MouseOverPlace == place)
			{
				return;
			}

			_MouseOverPlace = place;

			_MouseOverPlaceLabel?.Dispose();

			int width = 160;
			int height = 8;

			if (ConvertHiResToLoResClickAreas)
			{
				// Scales the area back up to screen coordinates, e.g. at 640x400 the tavern area
				// becomes (380, 190, 160, 120).
				area = new Rectangle((int)(area.X * (Width / 320f)), (int)(area.Y * (Height / 200f)), (int)(area.Width * (Width / 320f)), (int)(area.Height * (Height / 200f)));
			}

			// Centres a 160x8 label on the area. For the tavern example above: x = 380 + 0 = 380
			// and y = 190 + (120 - 8) / 2 = 246.
			int x = area.X + (area.Width - width) / 2;
			int y = area.Y + (area.Height - height) / 2;

			_MouseOverPlaceLabel = ChildAdd(x, y,
				new Label(width, height, Html.Build(Html.Center, Html.SpanLargeEeeOutline, caption))
			);

			if (_MouseOverPlaceLabel.Y != 8)
			{
				// Moves the label up by half of whatever its height exceeds 8, so a taller caption
				// such as the two-line exit text stays centred.
				var correctPosition = new Point(_MouseOverPlaceLabel.X, _MouseOverPlaceLabel.Y - (_MouseOverPlaceLabel.Height - 8) / 2);
				_MouseOverPlaceLabel.Position = correctPosition;
			}

			_MouseOverPlaceLabel.DrawTextShadow = true;
		}

		protected override void MouseClick(int x, int y, MouseButton button)
		{
			base.MouseClick(x, y, button);

			if (button != MouseButton.Left)
			{
				return;
			}

			if (!_AllowModeSwitch)
			{
				return;
			}

			// NotInWorld matches no case, so clicking empty street does nothing.
			switch (_MouseOverPlace)
			{
				case EGameMode.InKeep:
					_AllowModeSwitch = false;

					_OnSelectPlace.Invoke(EGameMode.InKeep);

					break;
				case EGameMode.InDungeon:
					_AllowModeSwitch = false;

					_OnSelectPlace.Invoke(EGameMode.InDungeon);

					break;
				case EGameMode.InDungeonLower_ClientOnly:
					_AllowModeSwitch = false;

					_OnSelectPlace.Invoke(EGameMode.InDungeonLower_ClientOnly);

					break;
				case EGameMode.InTavern:
					_AllowModeSwitch = false;

					_OnSelectPlace.Invoke(EGameMode.InTavern);

					break;
				case EGameMode.ExitSign:
					_AllowModeSwitch = false;

					// The exit does not invoke the callback directly; it waits for the
					// confirmation answer.
					OnClickExitSign();
					break;
			}
		}

		private void OnClickExitSign()
		{
			Msgbox.Show("Are you sure you want to return to the gallery?",
				new MsgboxBtnDef(
					"Yes",
					ExitSign_OnClickYes
				),
				new MsgboxBtnDef(
					"No",
					(msgbox) =>
					{
						// Declining re-enables clicks, because the click that opened the prompt
						// had cleared the flag.
						_AllowModeSwitch = true;
					}
				)
			);
		}

		private void ExitSign_OnClickYes(AMsgbox msgbox)
		{
			_AllowModeSwitch = false;

			_OnSelectPlace.Invoke(EGameMode.ExitSign);
		}
	}
}
