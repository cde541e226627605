/*
 * Records a sign-in. CreateOnline looks the user up by Id, then writes two rows with the same
 * user, organisation, refresh-token name and login time: one for the current sign-in and one for
 * the history. SysOnlinePack registers the service for the container.
 */
using JalleLor.Identity.Entities;
using JalleLor.System.SysOnline.Entities;
using OSharp.Core.Packs;
using OSharp.Entity;
using OSharp.Extensions;

namespace JalleLor.BasicManage.Provider.System
{
    /// <summary>The users who are signed in, one row per user and client.</summary>
    public interface ISysOnlineService
    {
        /// <summary>Writes the online row of a user and client, and the login into the history.</summary>
        OperationResult CreateOnline(string userId, string clientId);
    }

    public class SysOnlineService : ISysOnlineService
    {
        private readonly IRepository<User, int> _userRepository;
        private readonly IRepository<SYS_ONLINE, string> _onlineRepository;
        private readonly IRepository<SYS_ONLINE_HISTORY, string> _historyRepository;

        public SysOnlineService(IRepository<User, int> userRepository, IRepository<SYS_ONLINE, string> onlineRepository,
            IRepository<SYS_ONLINE_HISTORY, string> historyRepository)
        {
            _userRepository = userRepository;
            _onlineRepository = onlineRepository;
            _historyRepository = historyRepository;
        }

        public OperationResult CreateOnline(string userId, string clientId)
        {
            // The string id is cast to the int key of User before the lookup.
            User user = _userRepository.Get(userId.CastTo<int>());
            // An unknown user ends the call with QueryNull, and neither row is written.
            if (user == null)
            {
                return new OperationResult(OperationResultType.QueryNull, $"编号为“{userId}”的用户不存在");
            }
            // One timestamp serves both rows, so the online and history login times are equal; the
            // history also keeps its date part.
            DateTime now = DateTime.Now;
            // The token name is built from the client, e.g. client "web" gives "RefreshToken_web".
            string tokenName = $"RefreshToken_{clientId}";
            _onlineRepository.Insert(new SYS_ONLINE
            {
                USER_ID = user.Id, ORG_CODE = user.OrgCode, ORG_DESC = user.OrgDesc, REFRESH_TOKEN_NAME = tokenName, LOGIN_TIME = now
            });
            _historyRepository.Insert(new SYS_ONLINE_HISTORY
            {
                USER_ID = user.Id, ORG_CODE = user.OrgCode, ORG_DESC = user.OrgDesc, REFRESH_TOKEN_NAME = tokenName, LOGIN_TIME = now, LOGIN_DATE = now.Date
            });
            return new OperationResult(OperationResultType.Success);
        }
    }

    public class SysOnlinePack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            // Scoped: one instance per scope.
            services.AddScoped<ISysOnlineService, SysOnlineService>();
            return services;
        }
    }
}
