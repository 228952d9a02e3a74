/*
 * Hosts a per-game face renderer inside a UI control and optionally draws an achievement badge. A
 * static registry maps game IDs to renderer types, and CheckFaceRenderer creates a new renderer
 * only when the game ID changes. ChangeAppearance forwards appearance data, Update lets the
 * renderer load textures, and Draw paints the renderer followed by the badge and point count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Core.Utilities;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Text;
using BELRIRA.Assets;
using BELRIRA.Legacy.Entities;

namespace BELRIRA.Legacy.Client.UI.FaceRenderers
{
	internal class UiFaceRenderer : AControl
	{
		/// <summary>
		/// Loaded by the first constructor and shared by all instances.
		/// </summary>
		private static IBelriraTexture _ShieldTexture;
		private static readonly Dictionary<Int32, Type> _PlayerTypes = new Dictionary<Int32, Type>();
		/// <summary>
		/// Throws when the type lacks IFaceRenderer. Registering an ID again replaces the earlier
		/// type.
		/// </summary>
		internal static void RegisterPlayerType(Int32 gameID, Type type)
		{
			if (!type.GetInterfaces().Contains(typeof(IFaceRenderer)))
			{
				throw new Exception($"UiFace.RegisterPlayerType: Type {type} does not implement IFaceRenderer.");
			}
			UiFaceRenderer._PlayerTypes[gameID] = type;
		}

		private Int32 _GameID;
		private Int32 _AchievementPts;
		private IFaceRenderer _Renderer;
		private RenderedText _AchievementText;
		private readonly Boolean _ShowAchievements;
		private readonly Single _YStretch;
		
		private static void CheckFaceRenderer(UiFaceRenderer face, Int32 gameID)
		{
			// _GameID starts at 0, so an ID of 0 seen before any other leaves the renderer null
			// without a lookup. A new ID replaces the renderer, so earlier appearance state is not
			// carried over.
			if (gameID != face._GameID)
			{
				face._GameID = gameID;
				Type t;
				if (UiFaceRenderer._PlayerTypes.TryGetValue(gameID, out t))
				{
					face._Renderer = Reflections.Create<IFaceRenderer>(t);
				}
				else
				{
					face._Renderer = null;
				}
			}
		}
		
		public UiFaceRenderer(Int32 width = 62, Int32 height = 68, Boolean showAchievements = false, Single yStretch = 1.0f)
		{
			this.Width = width;
			this.Height = height;

			this._GameID = 0;
			this._AchievementPts = 0;
			this._Renderer = null;

			this._ShowAchievements = showAchievements;
			this._YStretch = yStretch;

			if (UiFaceRenderer._ShieldTexture == null)
			{
				UiFaceRenderer._ShieldTexture = BelriraTexture.FromFile(@"Common\Textures\ui.png").GetNamedLocalTexture("achievement-button");
			}
		}

		#region IFaceRenderer
		public void ChangeAppearance(GenericPlayer player)
		{
			UiFaceRenderer.CheckFaceRenderer(this, player?.GameID ?? 0);

			if (this._Renderer == null) return;
			// Clearing the text makes Draw rebuild it with the new count.
			if (this._AchievementPts != player.AchievementPointsCharacter)
			{
				this._AchievementPts = player.AchievementPointsCharacter;
				this._AchievementText = null;
			}

			this._Renderer.ChangeAppearance(player);
		}
		/// <summary>
		/// Unlike the player overload, this one leaves the achievement points unchanged.
		/// </summary>
		public void ChangeAppearance(Int32 gameID, params UInt16[] data)
		{
			UiFaceRenderer.CheckFaceRenderer(this, gameID);

			if (this._Renderer == null) return;

			this._Renderer.ChangeAppearance(data);
		}
		#endregion
		#region Overrides from AControl
		internal override void Update(Double totalSeconds, Double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);

			// The renderer reloads flagged textures here, so appearance changes show only after an
			// Update.
			this._Renderer?.Update();
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, Double totalSeconds)
		{
			base.Draw(batch, position, totalSeconds);

			this._Renderer?.Draw(batch, position, this.Width, this.Height, this._YStretch);

			if (this._ShowAchievements)
			{
				if (this._AchievementPts > 0)
				{
					// With the default width 62, the 16x16 shield sits at x + 50, y - 2 and
					// overlaps the top-right corner.
					batch.DrawUI(UiFaceRenderer._ShieldTexture, new Vector3(position.X + this.Width - 12, position.Y - 2, 0), new Vector2(16, 16), UiFaceRenderer._ShieldTexture.LocalUV);
				}
				if (this._AchievementPts > 0)
				{
					if (this._AchievementText == null)
					{
						this._AchievementText = new RenderedText(Html.Build(Html.Span(Color.White, true, 0), this._AchievementPts));
					}
					// Centers the number over the 16-pixel shield. For example, a text 10 pixels
					// wide starts at x + Width - 12 + 3.
					this._AchievementText?.Draw(batch, new Point(position.X + this.Width - 12 + (16 - this._AchievementText.Width) / 2, position.Y + 1));
				}
			}
		}
		#endregion

		/// <summary>
		/// Implementations are registered by game ID and are created through Reflections.Create
		/// when a UiFaceRenderer first sees that ID.
		/// </summary>
		public interface IFaceRenderer
		{
			/// <summary>
			/// Unique per game ID.
			/// </summary>
			Int32 GameID { get; }

			/// <summary>
			/// Changes appearance to the specified player.<para />
			/// Override this yourself.
			/// </summary>
			void ChangeAppearance(GenericPlayer player);

			/// <summary>
			/// Changes appearance to the specified player.<para />
			/// Override this yourself.
			/// </summary>
			void ChangeAppearance(params UInt16[] data);

			/// <summary>
			/// Update unit (not necessarily each frame).<para />
			/// Override this yourself.
			/// </summary>
			void Update();

			/// <summary>
			/// Draws unit (not necessarily each frame).<para />
			/// Override this yourself.
			/// </summary>
			/// <param name="batch">The current display batch.</param>
			/// <param name="position">The render position in screenspace.</param>
			void Draw(IUIDisplayBatch batch, Point position, Int32 width, Int32 height, Single yStretch);
		}
	}
}
