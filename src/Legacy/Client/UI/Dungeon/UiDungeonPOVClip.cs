/*
 * Describes clip entries for the dungeon point of view and keeps two static lookup tables, Flats
 * and Sides, indexed by distance and holding null in slots without an entry. Each entry records
 * which side is clipped, a graphic number and three requirement numbers. The values are fixed
 * data, and callers must check a slot for null before reading it.
 */
using System;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
	/// <summary>
	/// Array position, not the slot labels, is the index: Flats has 16 slots and the entry labelled
	/// 6L sits at index 8, while Sides has 12. Every flatReq in both tables lies within the Flats
	/// range, and every sideReq lies within the Sides range.
	/// </summary>
	internal class UiDungeonPOVClip
	{
		/// <summary>
		/// True when the clip is on the right; set separately for each entry.
		/// </summary>
		public readonly Boolean IsClipOnRight;
		public readonly Int32 Graphic;

		public readonly Int32 FlatAbsentReq;
		public readonly Int32 SideAbsentReq;
		public readonly Int32 AbsentReq2;

		/// <summary>
		/// Stores the arguments unchanged; all fields are readonly, so entries cannot change after
		/// the tables are built.
		/// </summary>
		public UiDungeonPOVClip(Boolean clipIsRight, Int32 graphic, Int32 flatReq, Int32 sideReq, Int32 req2)
		{
			this.IsClipOnRight = clipIsRight;
			this.Graphic = graphic;

			this.FlatAbsentReq = flatReq;
			this.SideAbsentReq = sideReq;
			this.AbsentReq2 = req2;
		}

		// Index = Distance;
		public static readonly UiDungeonPOVClip[] Flats = new[]
		{
			/*0*/	(UiDungeonPOVClip)null,
			/*1*/	(UiDungeonPOVClip)null,
			/*2*/	(UiDungeonPOVClip)null,
			/*3*/	(UiDungeonPOVClip)null,
			/*4*/	(UiDungeonPOVClip)null,
			/*5L*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 7, flatReq: 06, sideReq: 04, req2: 0),
			/*5R*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 7, flatReq: 07, sideReq: 05, req2: 1),
			/*6*/	(UiDungeonPOVClip)null,
			/*6L*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 6, flatReq: 07, sideReq: 06, req2: 2),
			/*6R*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 6, flatReq: 08, sideReq: 07, req2: 3),
			/*7L*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 4, flatReq: 11, sideReq: 08, req2: 5),
			/*8*/	(UiDungeonPOVClip)null,
			/*8L*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 3, flatReq: 11, sideReq: 09, req2: 6),
			/*8R*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 1, flatReq: 14, sideReq: 10, req2: 8),
			/*9*/	(UiDungeonPOVClip)null,
			/*9L*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 0, flatReq: 14, sideReq: 11, req2: 9),
		};
		// Index = Distance;
		public static readonly UiDungeonPOVClip[] Sides = new[]
		{
			/*0*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 8, flatReq: 5, sideReq: 04, req2: 06),
			/*1*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 9, flatReq: 6, sideReq: 05, req2: 07),
			/*2*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 9, flatReq: 8, sideReq: 06, req2: 07),
			/*3*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 8, flatReq: 9, sideReq: 07, req2: 08),
			/*4*/	(UiDungeonPOVClip)null,
			/*5*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 5, flatReq: 10, sideReq: 08, req2: 11),
			/*6*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 5, flatReq: 12, sideReq: 09, req2: 11),
			/*7*/	(UiDungeonPOVClip)null,
			/*8*/	new UiDungeonPOVClip(clipIsRight: false, graphic: 2, flatReq: 13, sideReq: 10, req2: 14),
			/*9*/	new UiDungeonPOVClip(clipIsRight: true,  graphic: 2, flatReq: 15, sideReq: 11, req2: 14),
			/*10*/	(UiDungeonPOVClip)null,
			/*11*/	(UiDungeonPOVClip)null,
		};
	}
}
