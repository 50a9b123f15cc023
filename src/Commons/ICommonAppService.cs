/*
 * Shared application-service contract that fetches a calculation by an optional id and saves a
 * CalculationDto; both return a CalculationDto.
 */
using System;
using System.Threading.Tasks;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.Commons
{
    public interface ICommonAppService : IApplicationService
    {
        Task<CalculationDto> GetCalculation(Guid? calId);
        Task<CalculationDto> SaveCalculation(CalculationDto input);
    }
}
