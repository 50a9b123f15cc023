/*
 * Serves CRUD and calculation endpoints for exposed penstock records, each linked to a separate
 * calculation record through CalculationID. Reads map the stored entity to a DTO and then attach
 * the calculation fetched through the common service. Calculations map a DTO to the entity, run
 * SpdSub on it and map the result back, so nothing is persisted there. Saving writes the
 * calculation first, then inserts or updates the penstock using the calculation Id that came back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService;
using Sylavex.EngineeringService.PenstockDesigns.Dtos;
using Sylavex.EngineeringService.PenstockDesigns;
using Sylavex.EngineeringService.Permissions;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;

namespace Sylavex.EngineeringService.PenstockDesigns
{
	public class ExposedPenstockAppService : CrudAppService<
	ExposedPenstock,
	ExposedPenstockDto,
	Guid,
	GetInputDto,
	CreateUpdateExposedPenstockDto,
	CreateUpdateExposedPenstockDto>, IExposedPenstockAppService
	{
		private readonly IExposedPenstockRepository _repository;
		private readonly ICommonAppService _commonAppService;

		/// <summary>
		/// Reading one record and listing share the same policy, while create, update and delete
		/// each have their own.
		/// </summary>
		protected override string GetPolicyName { get; set; } = "EngineeringService.ExposedPenstock";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.ExposedPenstock";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.ExposedPenstock.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.ExposedPenstock.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.ExposedPenstock.Delete";

        public ExposedPenstockAppService(ICommonAppService commonAppService, IExposedPenstockRepository repository)
			: base(repository)
		{
			_repository = repository;
			_commonAppService = commonAppService;
		}


		public async Task<ExposedPenstockDto> GetByCalculationID(Guid calId)
		{
			await CheckGetPolicyAsync().ConfigureAwait(false);
			// If several records share the calculation Id, only the first one the query returns is
			// used. If none match, the method returns null.
			var item = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == calId).FirstOrDefault();
			if (item == null) return null;
			var dto = ObjectMapper.Map<ExposedPenstock, ExposedPenstockDto>(item);
			dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);

			return dto;
		}


		public override async Task<ExposedPenstockDto> GetAsync(Guid id)
		{
			await CheckGetPolicyAsync().ConfigureAwait(false);
			// FindAsync yields null for an unknown Id, so this returns null instead of throwing.
			// CalById turns that null into EntityNotFoundException.
			var item = await _repository.FindAsync(id).ConfigureAwait(false);
			if (item == null) return null;
			var dto = ObjectMapper.Map<ExposedPenstock, ExposedPenstockDto>(item);
			dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);

			return dto;
		}


		public ExposedPenstockDto ImportFromUpload(List<IFormFile> files)
		{
			string modelName = "ExposedPenstock";

			var dto = new ExposedPenstockDto();

			// The first upload whose file name contains the model name is used. With no match, the
			// method returns null.
			var file = files
				   .Where(x => x.FileName.Contains(modelName))
				   .FirstOrDefault();

			if (file == null)
			{
				return null;
			}
			else
			{
				dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo())
					   .OfType<ExposedPenstockDto>()
					   .FirstOrDefault();

				if (dto == null)
				{
					return null;
				}
				else
				{
					// Mapping to the entity and back means the returned DTO holds only what
					// survives both mappings.
					var model = base.ObjectMapper.Map<ExposedPenstockDto, ExposedPenstock>(dto);
					dto = base.ObjectMapper.Map<ExposedPenstock, ExposedPenstockDto>(model);
					return dto;
				}
			}
		}


		public ActionResult<ExposedPenstockDto> Cal(ExposedPenstockDto dto)
		{

			var model = base.ObjectMapper.Map<ExposedPenstockDto, ExposedPenstock>(dto);

			// SpdSub works on the mapped entity, and the input DTO is replaced by a fresh mapping
			// of its result.
			model.SpdSub();

			dto = base.ObjectMapper.Map<ExposedPenstock, ExposedPenstockDto>(model);

			return dto;
		}




		public async Task<ExposedPenstockDto> CalById(Guid id)
		{
			var dto = await GetAsync(id).ConfigureAwait(false);
			if (dto == null) throw new EntityNotFoundException(typeof(ExposedPenstock), id);
			var model = base.ObjectMapper.Map<ExposedPenstockDto, ExposedPenstock>(dto);
			model.SpdSub();

			dto = base.ObjectMapper.Map<ExposedPenstock, ExposedPenstockDto>(model);


			return dto;
		}






		public async Task<ExposedPenstockDto> SaveModelDtoAsync(ExposedPenstockDto input, bool flagSaveas = false)
		{
			// Save-as and records without an Id count as creation, so they need the create policy.
			if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync().ConfigureAwait(false);
			else await CheckUpdatePolicyAsync().ConfigureAwait(false);
			if (input.Calculation == null) input.Calculation = new CalculationDto();
			// For save-as of a record already linked to a calculation, a suffix is added to the
			// scheme name and the calculation Id is cleared, as for a new calculation.
			if (flagSaveas && input.CalculationID != null)
			{
				input.Calculation.SchemeName = input.Calculation.SchemeName + "-副本";
				input.Calculation.Id = Guid.Empty;

			}
			input.Calculation.CalculationLabel = "明钢管计算";
			input.Calculation.CalculationType = "ExposedPenstock";
			// The calculation must be saved before the penstock so that CalculationID can take its
			// returned Id.
			input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
			input.CalculationID = input.Calculation.Id;

			if (flagSaveas || input.Id == Guid.Empty)
			{
				//insert
				input.Id = Guid.Empty;

				//深拷贝
				var item = base.ObjectMapper.Map<ExposedPenstockDto, ExposedPenstock>(input);

				// Id was reset to Empty just above, so save-as never reuses the source Id. The Id
				// from the insert is copied back into the returned DTO.
				var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);
				input.Id = saveitem.Id;
			}
			else
			{
				//update
				var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
				// The input is mapped onto the loaded entity, overwriting its fields in place
				// before UpdateAsync.
				base.ObjectMapper.Map(input, item);
				await _repository.UpdateAsync(item).ConfigureAwait(false);
			}



			return input;
		}

	}
}
