/*
 * An account the stand-in server keeps in memory from its creation (the login's create-account flag)
 * until the server ends: the credentials it was created with, what it enables, the agreement it
 * agreed to, the session logged in to it, if any, its characters in every game's gallery, its
 * achievements and the notes staff keep on it.
 */
using System;
using System.Collections.Generic;
using BELRIRA.Legacy;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Achievements;

namespace BELRIRA.Stubs
{
	internal sealed class Account
	{
		/// <summary>
		/// Both games and the social features; nothing blocked.
		/// </summary>
		internal const int DefaultFeatures = LegacyFeatures.FeatureYserbius | LegacyFeatures.FeatureTwinion
			| LegacyFeatures.FeatureBulletinBoardView | LegacyFeatures.FeatureGuilds | LegacyFeatures.FeatureGlobalChatPost;

		internal readonly string Name;
		internal readonly string Password;
		internal readonly LegacyFeatures Features = new LegacyFeatures(DefaultFeatures);
		internal EAccessLevel AccessLevel = EAccessLevel.Player;
		internal string Email;
		internal bool OptInNewsletter;
		internal bool OptInTesting;
		/// <summary>
		/// The agreement's name and both CRCs as the account's last agreement ack gave them.
		/// </summary>
		internal (string, uint, uint) Agreed;
		internal Session Session;
		internal readonly DateTime Created = DateTime.UtcNow;
		internal readonly List<Character> Characters = new List<Character>();
		internal readonly Dictionary<uint, AchievementStatus> Achievements = new Dictionary<uint, AchievementStatus>();
		internal readonly List<ServiceHandlers.Note> Notes = new List<ServiceHandlers.Note>();

		internal Account(string name, string password)
		{
			Name = name;
			Password = password;
		}
	}
}
