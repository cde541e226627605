/*
 * Registers UserScheduleWorker as a hosted service within OSharp's pack system. The pack is at
 * Business level with order 1. UsePack only marks the pack as enabled.
 */
using Microsoft.Extensions.DependencyInjection;
using OSharp.Core.Packs;
using System;
using System.ComponentModel;
using JalleLor.Application.Workplace;

namespace JalleLor.Application
{
    [Description("JalleLorBusiPack")]
    public class JalleLorBusiPack:OsharpPack
    {
        /// <summary>
        /// 启动等级
        /// </summary>
        public override PackLevel Level => PackLevel.Business;
        /// <summary>
        /// 排序
        /// </summary>
        public override int Order => 1;

        /// <summary>
        /// 将模块级服务依赖注入辅助类，实现此接口，添加自定义服务，由Service提供三个默认的依赖注入对象供使用
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            // The host starts this worker as a background service when the application starts.
            services.AddHostedService<UserScheduleWorker>();
            return services;
        }
        /// <summary>
        /// 使用模块服务
        /// </summary>
        /// <param name="provider"></param>
        public override void UsePack(IServiceProvider provider)
        {
            IsEnabled = true;
        }
    }
}
