// Stand-in for the game backend SDK's responses (GameSparks.Api: GSTypedResponse;
// GameSparks.Api.Responses): each reads the members the scripts use from the answer's JSON.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public class GSTypedResponse
    {
        public GSTypedResponse(GSData data) { BaseData = data; }

        public GSData BaseData { get; private set; }
        public GSData Errors { get { return BaseData.GetGSData("error"); } }
        public bool HasErrors { get { return Errors != null; } }
        public GSData ScriptData { get { return BaseData.GetGSData("scriptData"); } }
    }
}

namespace GameSparks.Api.Responses
{
    public class GetPropertyResponse : GSTypedResponse { public GetPropertyResponse(GSData d) : base(d) { } }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData d) : base(d) { }
        public string UserId { get { return BaseData.GetString("userId"); } }
        public string DisplayName { get { return BaseData.GetString("displayName"); } }
    }

    public class RegistrationResponse : AuthenticationResponse { public RegistrationResponse(GSData d) : base(d) { } }

    public class AccountDetailsResponse : AuthenticationResponse
    {
        public AccountDetailsResponse(GSData d) : base(d) { }
        public GSData ExternalIds { get { return BaseData.GetGSData("externalIds"); } }
        public List<string> Achievements { get { return BaseData.GetStringList("achievements"); } }
    }

    public class EndSessionResponse : GSTypedResponse { public EndSessionResponse(GSData d) : base(d) { } }
    public class LogEventResponse : GSTypedResponse { public LogEventResponse(GSData d) : base(d) { } }
    public class LogChallengeEventResponse : GSTypedResponse { public LogChallengeEventResponse(GSData d) : base(d) { } }
    public class AcceptChallengeResponse : GSTypedResponse { public AcceptChallengeResponse(GSData d) : base(d) { } }
    public class DeclineChallengeResponse : GSTypedResponse { public DeclineChallengeResponse(GSData d) : base(d) { } }

    public class GetUploadUrlResponse : GSTypedResponse
    {
        public GetUploadUrlResponse(GSData d) : base(d) { }
        public string Url { get { return BaseData.GetString("url"); } }
    }

    public class ListChallengeResponse : GSTypedResponse
    {
        public ListChallengeResponse(GSData d) : base(d) { }

        public List<_Challenge> ChallengeInstances { get { return BaseData.Rows("challengeInstances", c => new _Challenge(c)); } }

        public class _Challenge
        {
            readonly GSData data;
            public _Challenge(GSData d) { data = d; }
            public string ChallengeId { get { return data.GetString("challengeId"); } }
            public string NextPlayer { get { return data.GetString("nextPlayer"); } }
            public GSData ScriptData { get { return data.GetGSData("scriptData"); } }

            public List<_PlayerDetail> Accepted { get { return data.Rows("accepted", p => new _PlayerDetail(p)); } }

            public class _PlayerDetail
            {
                readonly GSData data;
                public _PlayerDetail(GSData d) { data = d; }
                public string Id { get { return data.GetString("id"); } }
                public string Name { get { return data.GetString("name"); } }
            }
        }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(GSData d) : base(d) { }

        public List<_LeaderboardData> Data { get { return BaseData.Rows("data", r => new _LeaderboardData(r)); } }

        public class _LeaderboardData
        {
            public _LeaderboardData(GSData d) { BaseData = d; }
            public GSData BaseData { get; private set; }
            public long? Rank { get { return BaseData.GetLong("rank"); } }
            public string UserId { get { return BaseData.GetString("userId"); } }
            public string UserName { get { return BaseData.GetString("userName"); } }
            public string Country { get { return BaseData.GetString("country"); } }
            public long? GetNumberValue(string key) { return BaseData.GetLong(key); }
        }
    }

    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        public AroundMeLeaderboardResponse(GSData d) : base(d) { }

        public List<_LeaderboardData> Data { get { return BaseData.Rows("data", r => new _LeaderboardData(r)); } }

        public class _LeaderboardData : LeaderboardDataResponse._LeaderboardData
        {
            public _LeaderboardData(GSData d) : base(d) { }
        }
    }
}
