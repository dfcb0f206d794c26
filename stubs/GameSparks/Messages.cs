// Stand-in for the game backend SDK's push messages (GameSparks.Api.Messages): each message class
// has the static Listener the scripts subscribe to; Backend.Deliver raises it on a later frame.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public class GSMessage
    {
        public GSMessage(GSData data) { BaseData = data; }
        public GSData BaseData { get; private set; }
    }

    public class ChallengeIssuedMessage : GSMessage
    {
        public static Action<ChallengeIssuedMessage> Listener;
        public ChallengeIssuedMessage(GSData d) : base(d) { }
    }

    public class ChallengeStartedMessage : GSMessage
    {
        public static Action<ChallengeStartedMessage> Listener;
        public ChallengeStartedMessage(GSData d) : base(d) { }
    }

    public class ChallengeTurnTakenMessage : GSMessage
    {
        public static Action<ChallengeTurnTakenMessage> Listener;
        public ChallengeTurnTakenMessage(GSData d) : base(d) { }
    }

    public class UploadCompleteMessage : GSMessage
    {
        public static Action<UploadCompleteMessage> Listener;
        public UploadCompleteMessage(GSData d) : base(d) { }
    }

    public class AchievementEarnedMessage : GSMessage
    {
        public static Action<AchievementEarnedMessage> Listener;
        public AchievementEarnedMessage(GSData d) : base(d) { }
        public string AchievementShortCode { get { return BaseData.GetString("achievementShortCode"); } }
        public string AchievementName { get { return BaseData.GetString("achievementName"); } }
    }

    public class NewHighScoreMessage : GSMessage
    {
        public static Action<NewHighScoreMessage> Listener;
        public NewHighScoreMessage(GSData d) : base(d) { }
        public string LeaderboardName { get { return BaseData.GetString("leaderboardName"); } }
        public _LeaderboardData LeaderboardData { get { return new _LeaderboardData(BaseData.GetGSData("leaderboardData")); } }

        public class _LeaderboardData
        {
            public _LeaderboardData(GSData d) { BaseData = d; }
            public GSData BaseData { get; private set; }
        }
    }

    public class ScriptMessage : GSMessage
    {
        public static Action<ScriptMessage> Listener;
        public ScriptMessage(GSData d) : base(d) { }
        public string ExtCode { get { return BaseData.GetString("extCode"); } }
        public GSData Data { get { return BaseData.GetGSData("data"); } }
    }
}
