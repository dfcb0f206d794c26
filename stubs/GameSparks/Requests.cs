// Stand-in for the game backend SDK's requests (GameSparks.Api.Requests): the Set... methods the
// scripts call record attributes; Send hands the request to the in-process backend (Backend.cs),
// which answers the callback on a later frame.
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api.Requests
{
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse
    {
        internal readonly JObject data = new JObject();

        protected GSTypedRequest() { data["request"] = GetType().Name; }

        protected TRequest Set(string key, object value)
        {
            data[key] = GSData.Token(value);
            return (TRequest)this;
        }

        public TRequest SetDurable(bool durable) { return Set("durable", durable); }

        public void Send(Action<TResponse> callback)
        {
            GameSparks.Backend.Submit(data, answer =>
            {
                TResponse response = (TResponse)Activator.CreateInstance(typeof(TResponse), answer);
                if (callback != null) callback(response);
            });
        }
    }

    public class GetPropertyRequest : GSTypedRequest<GetPropertyRequest, GetPropertyResponse>
    {
        public GetPropertyRequest SetPropertyShortCode(string code) { return Set("propertyShortCode", code); }
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest SetDisplayName(string name) { return Set("displayName", name); }
        public DeviceAuthenticationRequest SetScriptData(GSRequestData scriptData) { return Set("scriptData", scriptData); }
    }

    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest SetDisplayName(string name) { return Set("displayName", name); }
        public RegistrationRequest SetUserName(string name) { return Set("userName", name); }
        public RegistrationRequest SetPassword(string password) { return Set("password", password); }
        public RegistrationRequest SetScriptData(GSRequestData scriptData) { return Set("scriptData", scriptData); }
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest SetUserName(string name) { return Set("userName", name); }
        public AuthenticationRequest SetPassword(string password) { return Set("password", password); }
        public AuthenticationRequest SetScriptData(GSRequestData scriptData) { return Set("scriptData", scriptData); }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse> { }

    public class EndSessionRequest : GSTypedRequest<EndSessionRequest, EndSessionResponse> { }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest SetEventKey(string key) { return Set("eventKey", key); }
        public LogEventRequest SetEventAttribute(string name, string value) { return Set(name, value); }
        public LogEventRequest SetEventAttribute(string name, long value) { return Set(name, value); }
        public LogEventRequest SetEventAttribute(string name, GSData value) { return Set(name, value); }
    }

    public class LogChallengeEventRequest : GSTypedRequest<LogChallengeEventRequest, LogChallengeEventResponse>
    {
        public LogChallengeEventRequest SetChallengeInstanceId(string id) { return Set("challengeInstanceId", id); }
        public LogChallengeEventRequest SetEventKey(string key) { return Set("eventKey", key); }
        public LogChallengeEventRequest SetEventAttribute(string name, string value) { return Set(name, value); }
        public LogChallengeEventRequest SetEventAttribute(string name, long value) { return Set(name, value); }
        public LogChallengeEventRequest SetEventAttribute(string name, GSData value) { return Set(name, value); }
    }

    public class ListChallengeRequest : GSTypedRequest<ListChallengeRequest, ListChallengeResponse>
    {
        public ListChallengeRequest SetShortCode(string code) { return Set("shortCode", code); }
        public ListChallengeRequest SetState(string state) { return Set("state", state); }
        public ListChallengeRequest SetEntryCount(long count) { return Set("entryCount", count); }
    }

    public class AcceptChallengeRequest : GSTypedRequest<AcceptChallengeRequest, AcceptChallengeResponse>
    {
        public AcceptChallengeRequest SetChallengeInstanceId(string id) { return Set("challengeInstanceId", id); }
        public AcceptChallengeRequest SetMessage(string message) { return Set("message", message); }
    }

    public class DeclineChallengeRequest : GSTypedRequest<DeclineChallengeRequest, DeclineChallengeResponse>
    {
        public DeclineChallengeRequest SetChallengeInstanceId(string id) { return Set("challengeInstanceId", id); }
    }

    public class GetUploadUrlRequest : GSTypedRequest<GetUploadUrlRequest, GetUploadUrlResponse> { }

    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string code) { return Set("leaderboardShortCode", code); }
        public AroundMeLeaderboardRequest SetEntryCount(long count) { return Set("entryCount", count); }
        public AroundMeLeaderboardRequest SetIncludeFirst(long count) { return Set("includeFirst", count); }
        public AroundMeLeaderboardRequest SetIncludeLast(long count) { return Set("includeLast", count); }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest SetLeaderboardShortCode(string code) { return Set("leaderboardShortCode", code); }
        public LeaderboardDataRequest SetEntryCount(long count) { return Set("entryCount", count); }
    }
}
