// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms) as a local leaderboard service:
// the local user signs in at once (fails when the device is offline), ReportScore keeps each user's best score per leaderboard (in memory, for this run),
// leaderboards rank the stored scores (rank 1 = highest) and answer the requested range at once. The game asks for global all-time scores only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static readonly LocalUser user = new LocalUser();
		static readonly Dictionary<string, List<Score>> boards = new Dictionary<string, List<Score>>();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!boards.TryGetValue(board, out var scores)) boards[board] = scores = new List<Score>();
			var entry = scores.Find(s => s.userID == user.id);
			if (entry == null) scores.Add(entry = new Score { userID = user.id, value = score });
			else entry.value = Math.Max(entry.value, score);
			Debug.Log("[Social] score " + score + " reported to " + board + " for " + user.id + " (best " + entry.value + ")");
			callback(true);
		}

		public static ILeaderboard CreateLeaderboard() { return new Leaderboard(); }

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			callback(userIDs.Where(id => user.authenticated && id == user.id).Select(id => (IUserProfile)user).ToArray());
		}

		public static void ShowLeaderboardUI()
		{
			foreach (var board in boards)
				Debug.Log("[Social] leaderboard " + board.Key + ":" + string.Concat(Ranked(board.Key).Select(s => "\n  " + s.rank + ". " + s.userID + " " + s.value)));
		}

		// the stored scores of a board, ranked from 1 (highest; ties keep report order)
		internal static List<Score> Ranked(string board)
		{
			if (board == null || !boards.TryGetValue(board, out var scores)) return new List<Score>();
			var ranked = scores.OrderByDescending(s => s.value).Select(s => new Score { userID = s.userID, value = s.value }).ToList();
			for (int i = 0; i < ranked.Count; i++) ranked[i].rank = i + 1;
			return ranked;
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { Global }
	public enum TimeScope { AllTime }

	public struct Range
	{
		public int from;
		public int count;
		public Range(int fromValue, int valueCount) { from = fromValue; count = valueCount; }
	}

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IScore
	{
		long value { get; }
		string userID { get; }
		int rank { get; }
	}

	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		Range range { get; set; }
		TimeScope timeScope { get; set; }
		bool loading { get; }
		IScore[] scores { get; }
		void LoadScores(Action<bool> callback);
	}

	// id and userName are the same: the game takes localUser.userName as the id to find the player's own scores
	class LocalUser : ILocalUser
	{
		public string userName { get { return "LocalPlayer"; } }
		public string id { get { return "LocalPlayer"; } }
		public bool isFriend { get { return false; } }
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = !Host.Offline;
			Debug.Log(authenticated ? "[Social] signed in as " + userName : "[Social] sign-in failed: offline");
			callback?.Invoke(authenticated);
		}
	}

	class Score : IScore
	{
		public long value { get; set; }
		public string userID { get; set; }
		public int rank { get; set; }
	}

	class Leaderboard : ILeaderboard
	{
		public string id { get; set; }
		public UserScope userScope { get; set; }
		public Range range { get; set; }
		public TimeScope timeScope { get; set; }
		public bool loading => false;   // scores load at once
		public IScore[] scores { get; private set; }

		public void LoadScores(Action<bool> callback)
		{
			scores = Social.Ranked(id).Where(s => s.rank >= range.from && s.rank < range.from + range.count).ToArray();
			callback(true);
		}
	}
}
