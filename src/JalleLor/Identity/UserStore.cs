/*
 * Backs ASP.NET Core Identity's user manager with the User table of the scoped DbContext. Each
 * create, update or delete is saved at once. The normalized user name is never stored: it is made
 * by upper-casing UserName when read, and a lookup by name compares against the upper-cased
 * column. IdentityPack registers the store and, at start, gives each user lacking a UserDetail row
 * a new one.
 */
using JalleLor.Identity.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using OSharp.Core.Packs;
using OSharp.Entity;

namespace JalleLor.Identity
{
    /// <summary>The store of ASP.NET Core Identity's user manager, over the User table of the request's database context.</summary>
    public class UserStore : IQueryableUserStore<User>
    {
        private readonly DbContext _context;

        public UserStore(DbContext context)
        {
            _context = context;
        }

        public IQueryable<User> Users => _context.Set<User>();

        /// <summary>Adds the user with its detail row.</summary>
        public async Task<IdentityResult> CreateAsync(User user, CancellationToken cancellationToken)
        {
            // A new user gets a detail row, saved with it in the same SaveChanges.
            user.UserDetail ??= new UserDetail();
            _context.Add(user);
            await _context.SaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> UpdateAsync(User user, CancellationToken cancellationToken)
        {
            _context.Update(user);
            await _context.SaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> DeleteAsync(User user, CancellationToken cancellationToken)
        {
            _context.Remove(user);
            await _context.SaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        /// <summary>
        /// An id that is not an int, such as empty or "abc", finds nobody without a query.
        /// </summary>
        public Task<User> FindByIdAsync(string userId, CancellationToken cancellationToken)
            => int.TryParse(userId, out int id) ? Users.FirstOrDefaultAsync(u => u.Id == id, cancellationToken) : Task.FromResult<User>(null);

        /// <summary>The user whose name, upper-cased, is <paramref name="normalizedUserName"/>.</summary>
        public Task<User> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken)
            => Users.FirstOrDefaultAsync(u => u.UserName.ToUpper() == normalizedUserName, cancellationToken);

        public Task<string> GetUserIdAsync(User user, CancellationToken cancellationToken) => Task.FromResult(user.Id.ToString());

        public Task<string> GetUserNameAsync(User user, CancellationToken cancellationToken) => Task.FromResult(user.UserName);

        public Task SetUserNameAsync(User user, string userName, CancellationToken cancellationToken)
        {
            user.UserName = userName;
            return Task.CompletedTask;
        }

        /// <summary>The table keeps no normalized name: it is made from the name when asked.</summary>
        public Task<string> GetNormalizedUserNameAsync(User user, CancellationToken cancellationToken) => Task.FromResult(user.UserName?.ToUpperInvariant());

        /// <summary>
        /// Ignored, since the normalized name is made from UserName and not kept.
        /// </summary>
        public Task SetNormalizedUserNameAsync(User user, string normalizedName, CancellationToken cancellationToken) => Task.CompletedTask;

        /// <summary>
        /// The store does not dispose the context it was given.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Registers the user manager over <see cref="UserStore"/>, and gives every user without a detail row one at start.</summary>
    public class IdentityPack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Application;

        public override IServiceCollection AddServices(IServiceCollection services)
        {
            // AddIdentityCore registers the user manager without sign-in or cookies; it needs the
            // IUserStore registered next.
            services.AddIdentityCore<User>();
            services.AddScoped<IUserStore<User>, UserStore>();
            return services;
        }

        public override void UsePack(IServiceProvider provider)
        {
            using IServiceScope scope = provider.CreateScope();
            // The context is resolved from a new scope, which is disposed when UsePack returns.
            DefaultDbContext context = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            // The null check on the navigation becomes a query for users with no related detail
            // row; each found user gets one, all saved together below.
            foreach (User user in context.Set<User>().Where(u => u.UserDetail == null).ToList())
            {
                user.UserDetail = new UserDetail();
            }
            context.SaveChanges();
            // The pack is marked enabled only after the detail rows are saved.
            IsEnabled = true;
        }
    }
}
