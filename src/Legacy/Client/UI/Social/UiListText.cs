/*
 * A chat log list that formats and colors messages by type and can carry a row of filter tabs
 * above it. SetTabs creates the tabs on the parent. Selecting a tab stores its types in MsgTypes,
 * clears the list and resets the chat cache's handled state, then calls the tab-switch callback.
 * SwitchToBestTabForThisMsgType chooses a tab for an incoming type, and AddMessageChat turns a
 * message into a styled line through AddMessageTyped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Chat;

namespace BELRIRA.Legacy.Client.UI.Social
{
    internal class UiListText : ListText
    {
        /// <summary>
        /// This value is copied into each tab when SetTabs creates it, so it must be set before
        /// SetTabs to take effect.
        /// </summary>
        internal bool OptionMarkMessagesAsTavern;

        /// <summary>
        /// Holds the types of the tab last passed to OnTabSelected, and is null until then.
        /// </summary>
        internal EMessageType[] MsgTypes { get; private set; }

        private UiListTextTab[] _Tabs;
        /// <summary>
        /// Reading this marks the first tab selected if none is, then returns the first selected
        /// tab.
        /// </summary>
        internal UiListTextTab SelectedTab
        {
            get
            {
                SelectFirstTabIfNoneAreSelected();
                return _Tabs.Where(d => d.Selected).FirstOrDefault();
            }
        }

        internal IEnumerable<ChatTabDef> TabDefs { get { return _Tabs.Select(d => d.Definition); } }

        internal UiListText(int width, int height, bool allowLock = true, Color? edgeHue = null, bool shrinkForTabs = true)
            : base(width, height, allowLock, edgeHue)
        {
            _ShrinkForTabs = shrinkForTabs;
        }

        /// <summary>
        /// Makes sure a tab is selected before the base list is cleared.
        /// </summary>
        internal override void ClearAll()
        {
            SelectFirstTabIfNoneAreSelected();
            base.ClearAll();
        }


        private Action _OnTabSwitch;
        private readonly bool _ShrinkForTabs;
        /// <summary>
        /// Replaces the tab row. Null or empty tabs dispose any existing tabs and undo the shrink.
        /// Otherwise the old tabs are disposed, and new ones are built and added to Parent at Y -
        /// TabHeight, left to right from X + 1 with 2-pixel gaps. Parent must be set first.
        /// </summary>
        internal void SetTabs(UiListText list, Color hueEdge, Action onTabSwitch, params ChatTabDef[] tabs)
        {
            _OnTabSwitch = onTabSwitch;

            if (tabs == null || tabs.Length == 0)
            {
                if (_Tabs != null)
                {
                    foreach (UiListTextTab tab in _Tabs)
                        tab.Dispose();
                    _Tabs = null;
                    // Undoes the earlier shrink: the list grows back by one tab height and moves
                    // up by the same amount.
                    if (_ShrinkForTabs)
                    {
                        Height += UiListTextTab.TabHeight;
                        // The inner list is kept 1 pixel shorter than this control.
                        _InternalList.Height = Height - 1;
                        Position = new Point(X, Y - UiListTextTab.TabHeight);
                    }
                }
                return;
            }

            // Shrinking happens only when going from no tabs to tabs, so a later SetTabs with new
            // tabs does not shrink the list twice.
            if (_Tabs == null)
            {
                if (_ShrinkForTabs)
                {
                    Height -= UiListTextTab.TabHeight;
                    _InternalList.Height = Height - 1;
                    Position = new Point(X, Y + UiListTextTab.TabHeight);
                }
            }
            else
            {
                foreach (UiListTextTab tab in _Tabs)
                    tab.Dispose();
            }

            List<UiListTextTab> tabList = new List<UiListTextTab>();
            for (int i = 0; i < tabs.Length; i++)
            {
                ChatTabDef tab = tabs[i];
                UiListTextTab tabObj = new UiListTextTab(list, tab, hueEdge);

                tabObj.OptionMarkMessagesAsTavern = OptionMarkMessagesAsTavern;
                tabObj.OptionFilterTavernMessages = tab.FilterTavernMessages;
                tabList.Add(tabObj);
            }

            _Tabs = tabList.ToArray();

            int x = X + 1;
            foreach (UiListTextTab tab in _Tabs)
            {
                Parent.ChildAdd(x, Y - UiListTextTab.TabHeight, tab);
                x += tab.Width + 2;
            }
        }

        /// <summary>
        /// Clearing and the cache reset happen only when a ClientState is registered, but the
        /// callback runs either way.
        /// </summary>
        internal void OnTabSelected(UiListTextTab tab)
        {
            MsgTypes = tab.Definition.Types;
            ClientState state = CoreBusServices.Get<ClientState>();
            if (state != null)
            {
                ClearAll();
                state.ChatCache.ResetChatMessageHandledState();
            }
            _OnTabSwitch();
        }

        /// <summary>
        /// Leaves the selection alone if the current tab already shows this type. Otherwise it
        /// picks the tab with the shortest type list that contains it, taking the first on a tie.
        /// For example, with an all-types tab of 10 types and a Party tab of 1, a Party message
        /// selects the Party tab.
        /// </summary>
        internal void SwitchToBestTabForThisMsgType(EMessageType msgType)
        {
            if (_Tabs == null || _Tabs.Length == 0)
                return;

            if (SelectedTab?.Definition.Types.Contains(msgType) == true)
                return;

            UiListTextTab tab = _Tabs.Where(d => d.Definition.Types.Contains(msgType)).OrderBy(d => d.Definition.Types.Count()).FirstOrDefault();
            if (tab == null)
                return;

            SelectTabByNameApi(tab.Definition.NameAPI);
        }

        /// <summary>
        /// Selects the tab whose NameAPI matches and deselects the rest. With no match nothing
        /// changes, and with several matches the last one wins.
        /// </summary>
        internal void SelectTabByNameApi(string nameApi)
        {
            for (int i = 0; i < _Tabs.Length; i++)
                if (_Tabs[i].Definition.NameAPI == nameApi)
                    for (int j = 0; j < _Tabs.Length; j++)
                        _Tabs[j].Selected = i == j;
        }

        /// <summary>
        /// Does nothing when there are no tabs, because the null result does not equal false.
        /// </summary>
        private void SelectFirstTabIfNoneAreSelected()
        {
            if (_Tabs?.Where(d => d.Selected).Any() == false)
                _Tabs[0].Selected = true;
        }


        /// <summary>
        /// Speech text is used unchanged, and Emote joins the name and text with a space. Whisper,
        /// Party, Guild and Global get a bracket tag and an optional name prefix. Other types are
        /// dropped when their text is empty.
        /// </summary>
        internal void AddMessageChat(ChatMessage msg)
        {
            string info = null;
            switch (msg.MessageType)
            {
                default:
                    if (!string.IsNullOrEmpty(msg.Text))
                    {
                        if (!string.IsNullOrEmpty(msg.Name))
                            info = msg.Name + ": " + msg.Text;
                        else
                            info = msg.Text;
                    }
                    break;

                case EMessageType.Speech: // <player> says, "Hello."
                    info = msg.Text;
                    break;

                case EMessageType.Emote: // <player> speaks into a capped bottle.
                    info = (string.IsNullOrEmpty(msg.Name) ? "" : msg.Name + " ") + msg.Text;
                    break;

                case EMessageType.Whisper: // [<player> whispers to you]: hello there.
                    info = "[Whisper] " + (string.IsNullOrEmpty(msg.Name) ? "" : msg.Name + ": ") + msg.Text;
                    break;

                case EMessageType.Party:
                    info = "[Party] " + (string.IsNullOrEmpty(msg.Name) ? "" : msg.Name + ": ") + msg.Text;
                    break;

                case EMessageType.Guild:
                    info = "[Guild] " + (string.IsNullOrEmpty(msg.Name) ? "" : msg.Name + ": ") + msg.Text;
                    break;

                case EMessageType.Global:
                    info = "[Global] " + (string.IsNullOrEmpty(msg.Name) ? "" : msg.Name + ": ") + msg.Text;
                    break;
            }

            if (info != null)
                AddMessageTyped(msg.MessageType, info, msg.ClassColorOverride);
        }

        /// <summary>
        /// Maps each type to an inline style. Speech and Emote take their color from the class
        /// override.
        /// </summary>
        private void AddMessageTyped(EMessageType type, string text, sbyte speechClassColorOverride)
        {
            switch (type)
            {
                default:
                    AddEntry(text, null, "font: default; color: #111");
                    break;

                case EMessageType.Flavor:
                    AddEntry(text, null, "font: default; color: #111");
                    break;

                case EMessageType.System:
                case EMessageType.System_NotPersistedBetweenModes:
                    AddEntry(text, null, "font: default; color: #247");
                    break;

                case EMessageType.Speech: // <player> says, "Hello."
                    // An override of -1 gives #555; any other value is cast through byte to a
                    // character class, and that class's dark color is used.
                    string classColorSpeech = speechClassColorOverride == -1 ? "555" : Colors.GetHexFromColor(Colors.GetColorFromClassDark((ECharacterClass)(byte)speechClassColorOverride)); //defaultDark
                    AddEntry(text, null, "font: default; color: #" + classColorSpeech);
                    break;

                case EMessageType.Party:
                    AddEntry(text, null, "font: default; color: #33c");
                    break;

                case EMessageType.Guild:
                    AddEntry(text, null, "font: default; color: #383");
                    break;

                case EMessageType.Whisper: // [<player> whispers to you]: hello there.
                    AddEntry(text, null, "font: default; color: #838");
                    break;

                case EMessageType.Emote: // <player> speaks into a capped bottle.
                    string classColorEmote = speechClassColorOverride == -1 ? "080" : Colors.GetHexFromColor(Colors.GetColorFromClassDark((ECharacterClass)(byte)speechClassColorOverride)); //green
                    AddEntry(text, null, "font: default; color: #" + classColorEmote);
                    break;

                case EMessageType.Global:
                    AddEntry(text, null, "font: default; color: #850");
                    break;

                case EMessageType.Combat:
                    AddEntry(text, null, "font: default; color: #111");
                    break;

                case EMessageType.Combat_Harmful:
                    AddEntry(text, null, "font: default; color: #f64");
                    break;

                case EMessageType.Combat_Beneficial:
                    AddEntry(text, null, "font: default; color: #46f");
                    break;

                case EMessageType.HealthRestore_Blue:
                    AddEntry(text, null, "font: default; color: #27c");
                    break;

                case EMessageType.ManaRestore_Purple:
                    AddEntry(text, null, "font: default; color: #80a");
                    break;

                case EMessageType.Achievement_Yellow:
                    AddEntry(text, null, "font: default; color: #a80");
                    break;
            }
        }
    }
}
