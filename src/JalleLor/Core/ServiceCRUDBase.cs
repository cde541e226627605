/*
 * Adds three POST actions to the inherited query ones: they insert, update and delete rows of
 * TEntity by handing the posted DTOs or keys straight to the repository and turning its result
 * into an AjaxResult. Each action needs a signed-in user and runs inside a unit of work.
 */
using JalleLor.Core.Utils;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization;
using OSharp.Data;
using OSharp.Entity;

namespace JalleLor.Core
{
    /// <summary>The query actions of one entity, and the actions that add, change and delete its rows.</summary>
    public abstract class ServiceCRUDBase<TEntity, TInputDto, TOutputDto, TKey> : ServiceQueryBase<TEntity, TInputDto, TOutputDto, TKey>
        where TEntity : class, IEntity<TKey>, new()
        where TInputDto : IInputDto<TKey>
        where TOutputDto : IOutputDto
        where TKey : IEquatable<TKey>
    {
        protected ServiceCRUDBase(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// Resolved again on each access with GetService, so it is null if no IGenerateService is
        /// registered; GeneratePack registers one per request scope.
        /// </summary>
        protected IGenerateService GenerateService => ServiceProvider.GetService<IGenerateService>();

        /// <summary>新增</summary>
        [HttpPost]
        [LoggedIn]
        [UnitOfWork]
        public virtual async Task<AjaxResult> Create(TInputDto[] dtos)
        {
            // One OperationResult comes back for the whole array, not one per DTO.
            return (await Repository.InsertAsync(dtos)).ToAjaxResult();
        }

        /// <summary>更新</summary>
        [HttpPost]
        [LoggedIn]
        [UnitOfWork]
        public virtual async Task<AjaxResult> Update(TInputDto[] dtos)
        {
            return (await Repository.UpdateAsync(dtos)).ToAjaxResult();
        }

        /// <summary>删除</summary>
        [HttpPost]
        [LoggedIn]
        [UnitOfWork]
        public virtual async Task<AjaxResult> Delete(TKey[] ids)
        {
            return (await Repository.DeleteAsync(ids)).ToAjaxResult();
        }
    }
}
