extern alias server;

/*
 * The login screen's jobs through ModeLogin and the client's own handlers, with no window: a name,
 * password or date of birth refused before any connection; the agreement asked for before the choice
 * of game and agreeing going on to it; the news list read from the patch site into articles; the
 * saved password kept in settings.xml only while its checkbox is checked. Logging in is NetworkTests'
 * handshake.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BELRIRA;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.FileSystem.Building;
using BELRIRA.Core.Input;
using BELRIRA.Core.IO;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Legacy.Systems.News;
using BELRIRA.Packets.Login;
using Xunit;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	public class LoginTests : IDisposable
	{
		private sealed class NoConsole : IConsole
		{
			public void Write(string value) { }
			public void WriteLine(string value) { }
		}

		internal static readonly string Resources = FindResources(AppContext.BaseDirectory);

		/// <summary>
		/// The packs LpkBuilder makes of the resource folder, as the stand-in patch server serves them.
		/// </summary>
		internal static readonly Lazy<LPKFileSystem> Packs = new Lazy<LPKFileSystem>(() => BuildPacks(Resources));

		/// <summary>
		/// Builds the client's packs of a folder by its manifest with LpkBuilder and loads them.
		/// </summary>
		internal static LPKFileSystem BuildPacks(string folder)
		{
			var desc = new LpkBuildDesc(folder, flags: new[] { "clientonly" });
			Assert.True(LpkBuilder.DevOnly_BuildAndDeploy(desc, new NoConsole(), null));
			return LPKFileSystem.Load(new[] { desc.PathBuildDirectory });
		}

		private static string FindResources(string folder) =>
			Directory.Exists(Path.Combine(folder, "KitCommunityRes")) ? Path.Combine(folder, "KitCommunityRes") : FindResources(Path.GetDirectoryName(folder));

		private readonly UserInterface _Ui = CoreBusServices.Register(new UserInterface(new InputManager()), true);
		private readonly ModeLogin _Mode = new ModeLogin();

		// The messages' numbered strings come from the packs' localization.
		public LoginTests()
		{
			CoreBusServices.Register(Packs.Value, true);
			CoreBusAssets.Register(new UiTests.TestFonts());
		}

		public void Dispose()
		{
			_Mode.Dispose();
			Msgbox.CloseAll();
			CoreBusServices.Unregister<LPKFileSystem>(false);
		}

		private int Messages => _Ui.OpenControls.OfType<AMsgbox>().Count();

		[Fact]
		public void LogIn_ANameOrPasswordAccountSanityRefusesIsCaughtBeforeAnyConnection()
		{
			Assert.False(_Mode.BtnLogIn_OnClick("q", "secret1"));
			Assert.False(_Mode.BtnLogIn_OnClick("al.ice", "secret1"));
			Assert.False(_Mode.BtnLogIn_OnClick("alice", "secret\u007f"));
			Assert.Equal((3, null), (Messages, _Mode.AccountName));
		}

		[Fact]
		public void CreateAccount_AMismatchAShortPasswordAnImpossibleDateAndAnAgeUnder13AreCaught()
		{
			DateTime twelve = DateTime.UtcNow.AddYears(-12);

			Assert.False(_Mode.BtnCreateAccount_OnClick("alice", "secret1", "secret2"));
			Assert.False(_Mode.BtnCreateAccount_OnClick("alice", "abc", "abc"));
			Assert.False(_Mode.BtnDOBConfirm_OnClick(2, 30, 1990));
			Assert.False(_Mode.BtnDOBConfirm_OnClick(twelve.Month, twelve.Day, twelve.Year));
			Assert.Equal((4, null), (Messages, _Mode.AccountName));
		}

		[Fact]
		public async Task News_TheNewsListOfThePatchSiteIsReadIntoItsArticles()
		{
			TcpListener site = new TcpListener(IPAddress.Loopback, 0);
			site.Start();
			string patchSite = Settings.PatchSite;
			Settings.PatchSite = $"http://127.0.0.1:{((IPEndPoint)site.LocalEndpoint).Port}";
			var received = new TaskCompletionSource<NewsItem[]>();
			try
			{
				NewsItem.RequestNews(received.SetResult);
				using (TcpClient client = site.AcceptTcpClient())
				using (StreamReader request = new StreamReader(client.GetStream()))
				{
					Assert.StartsWith("GET /news-for-client.php ", request.ReadLine());
					while (request.ReadLine() != "") { }
					byte[] news = Encoding.UTF8.GetBytes("#newsitem=a\nFirst\n2025-01-01\nAnn\nLine one\nLine two\n#newsitem=b\nSecond\n2025-02-02\nBob\nOnly line\n");
					client.GetStream().Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {news.Length}\r\nConnection: close\r\n\r\n").Concat(news).ToArray());
				}
			}
			finally
			{
				Settings.PatchSite = patchSite;
				site.Stop();
			}

			NewsItem[] items = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
			Assert.Equal(new[] { "First", "Second" }, items.Select(i => i.HeadLine));
			Assert.Equal(("2025-02-02", "Bob"), (items[1].Date, items[1].PosterName));
			Assert.Equal(new[] { new[] { "Line one", "Line two" }, new[] { "Only line" } }, items.Select(i => i.Text));
		}
	}

	// In the kernel's collection: the client's handlers log (Tracer), which needs SDL and Platform set
	// up as the entry point does, and the kernel's fixture has started it; settings.xml lies in its
	// local folder.
	[Collection("Kernel")]
	public class LoginSessionTests
	{
		[Fact]
		public void Agreement_AskedBeforeTheChoiceOfGameAndAgreeingGoesOn()
		{
			using GameServer standIn = new GameServer(0, () => 42, resources: LoginTests.Resources);
			standIn.Start();
			using var session = new NetworkTests.ClientSession(standIn.Port, 42, "dora", "secret1", true);

			session.Until(() => session.Agreement != null);
			var (name, crc32, crc32b) = session.Agreement.Value;
			Assert.False(session.SelectGameAllowed);

			session.Client.Send(new CmsgAgreementAck(name, crc32, crc32b));
			session.Until(() => session.SelectGameAllowed);
		}

		[Fact]
		public void SavePassword_TheCheckboxKeepsThePasswordInSettingsXmlAndUncheckedItIsGone()
		{
			var mode = new ModeLogin();
			string file = Path.Combine(Platform.PathLocalSettings, "settings.xml");

			mode.SavePassword(true, "tulip42x");
			Settings.Save();
			(Settings.SavePassword, Settings.SavedPassword) = (false, null);
			Settings.Load();
			Assert.Equal((true, "tulip42x"), (Settings.SavePassword, Settings.SavedPassword));
			if (!OperatingSystem.IsWindows())
				Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(file));

			mode.SavePassword(false, "tulip42x");
			Settings.Save();
			Settings.Load();
			Assert.Equal((false, null), (Settings.SavePassword, Settings.SavedPassword));
			Assert.DoesNotContain("tulip42x", File.ReadAllText(file));
			mode.Dispose();
		}
	}
}
