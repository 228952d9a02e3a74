/*
 * Builds one message-board post frame by reading its fields straight from a network reader. It
 * lays out the author column on the left, the text and timestamps to its right, and optional
 * Delete and Edit buttons along the bottom. The height starts at 8 and grows through
 * IncreaseHeight as children are added. The buttons only pass the post ID, and for Edit also the
 * text, to the callbacks supplied by the caller.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.IO;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.UI.FaceRenderers;

namespace BELRIRA.Legacy.Client.UI.Social.TavernBoard
{
    internal class UiTavernBoardPost : Frame
    {
        private static readonly Color Hue = Colors.GreyLighter;
        private const bool AllowEditButtons = true;

        private readonly int _PostID;
        private readonly string _Text;
        private readonly DateTime _TimeEditedUtc;
        private readonly string _EditorName;
        private readonly string _EditReason;

        private readonly Action<int> _OnClickDeleteButton;
        private readonly Action<int, string> _OnClickEditButton;
        
        internal UiTavernBoardPost(int width, IReader reader, bool permissionThreadDelete, bool permissionThreadEdit, Action<int> onDeleteButton, Action<int, string> onEditButton) : base (width, 8)
        {
            HueEdge = Colors.UiNeutralLightBlue;
            HueFill = Colors.WhiteOff;
            BevelAmount = -1;

            ClientState state = CoreBusServices.Get<ClientState>();

            _OnClickDeleteButton = onDeleteButton;
            _OnClickEditButton = onEditButton;

            // Fields are read in a fixed order: ID, sent time, text, author block, then edit
            // block. This order must match the writer, or every later field is misread.
            _PostID = reader.Read7BitInt();
            DateTime timeSentUtc = DateTime.FromBinary(reader.ReadLong());

            _Text = reader.ReadAsciiPrefix();
                        
            bool hasAuthorInfo = reader.ReadBool();
            // This stays MinusOne when there is no author info, so in that case only the
            // thread-edit permission can show the Edit button.
            Serial poster = Serial.MinusOne;
            if (hasAuthorInfo)
            {
                poster = (Serial)reader.ReadInt();
                ushort gameID = reader.ReadUShort();
                int version = 0;
                Legacy.Assets.Constants.ECharacterSerialization serializationLevel = (Legacy.Assets.Constants.ECharacterSerialization)reader.ReadUShort();

                
                // Gets a player object from the client state and deserializes the remaining author
                // data into it at the serialization level that was sent.
                Entities.GenericPlayer m = state.GetPlayer(poster, gameID, true);
                m.Deserialize(reader, serializationLevel, ref version);

                // The face is drawn at half this height, which is 41 pixels in hi-res mode and 34
                // otherwise, inside a frame 2 pixels taller.
                int faceHeight = Settings.IsHiResMode ? 82 : 68;

                UiCtors.CreateFrameBevel(this, 19, 2, 33, (faceHeight / 2) + 2, Hue, Hue);
                ChildLast.ChildAdd(1, 1, new UiFaceRenderer(31, (faceHeight / 2))).ChangeAppearance(m);
                ChildAdd(0, ChildLast.Bottom + 2, new Label(70, 12, Html.Build(Html.Center, Html.SpanDefault000, m.Name)));
                IncreaseHeight(ChildLast);
            }
            else
            {
                string nickname = reader.ReadAsciiPrefix();
                ChildAdd(3, 3, new Label(65, 10, Html.Build(Html.Center, Html.SpanDefault000, nickname, "<br/><i>Deleted")));
                IncreaseHeight(ChildLast);
            }

            bool hasBeenEdited = reader.ReadBool();
            if (hasBeenEdited)
            {
                _TimeEditedUtc = DateTime.FromBinary(reader.ReadLong());
                _EditorName = reader.ReadAsciiPrefix();
                _EditReason = reader.ReadAsciiPrefix();
            }
            
            // The post text starts at x 68, to the right of the author column, and is 71 pixels
            // narrower than the frame.
            ChildAdd(68, 3, new Label(Width - 71, 10, Html.Build(Html.SpanDefault000, _Text)));
            AddTextAtBottom(Html.Build(Html.Right, Html.SpanSmall333, "Posted ", UiTavernDateFormatter.Format(timeSentUtc)));
            if (!string.IsNullOrEmpty(_EditorName))
                AddTextAtBottom(Html.Build(Html.Right, Html.SpanSmall333, "Edited by ", _EditorName, " ", UiTavernDateFormatter.Format(_TimeEditedUtc)));

            // Buttons line up from right to left, 40 wide with 3-pixel gaps. Delete goes at Width
            // - 43 and Edit at Width - 86; if Delete is absent, Edit goes at Width - 43.
            if (AllowEditButtons && (_OnClickDeleteButton != null || _OnClickEditButton != null))
            {
                int spacing = Settings.IsHiResMode ? 15 : 12;
                int buttonWidth = 40;
                int x = Width;
                int y = Height;

                if (permissionThreadDelete)
                {
                    x -= buttonWidth + 3;
                    UiCtors.CreateButton_Standard(this, x, y, buttonWidth, spacing, Html.Build(Html.SpanDefault000, "Delete"), Colors.GreyMedium, null, BtnDelete_OnClick);
                }

                if (permissionThreadEdit || poster == state.PlayerSerial)
                {
                    x -= buttonWidth + 3;
                    UiCtors.CreateButton_Standard(this, x, y, buttonWidth, spacing, Html.Build(Html.SpanDefault000, "Edit"), Colors.GreyMedium, null, BtnEdit_OnClick);
                }

                // Extends the frame 3 pixels below the last button. If no button was added, this
                // measures from the last text label instead.
                IncreaseHeight(ChildLast, 3);
            }

            Size = new Point(Width, Height);
        }

        /// <summary>
        /// When the frame grows to the last child's bottom plus 9, the line goes 2 pixels below
        /// that child and the height follows it. Otherwise the line is placed at Height - 8 and the
        /// height is unchanged.
        /// </summary>
        private void AddTextAtBottom(string text)
        {
            if (IncreaseHeight(ChildLast, 9))
            {
                ChildAdd(68, ChildLast.Bottom + 2, new Label(Width - 71, 10, text));
                IncreaseHeight(ChildLast);
            }
            else
            {
                ChildAdd(68, Height - 8, new Label(Width - 71, 10, text));
            }
        }

        private void BtnDelete_OnClick(AControl control)
        {
            _OnClickDeleteButton?.Invoke(_PostID);
        }

        private void BtnEdit_OnClick(AControl control)
        {
            _OnClickEditButton?.Invoke(_PostID, _Text);
        }

        /// <summary>
        /// Measures from ChildLast and grows Height to its bottom plus the extra pixels. It never
        /// shrinks the frame and returns true only when the height grew.
        /// </summary>
        private bool IncreaseHeight(AControl lastControl, int additionalHeight = 1)
        {
            int cand = (ChildLast.Bottom + additionalHeight);

            if (Height < cand)
            {
                Height = cand;
                return true;
            }

            return false;
        }
    }
}
