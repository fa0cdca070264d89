/*
 * Holds a fixed catalogue of area types that is built at construction, checked against length
 * limits and cached in a dictionary keyed by identifier. Single lookups and the full listing both
 * read that cache and never rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Properties;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.AreaTypes
{
	/// <summary>
	/// Default implementation for <see cref="IAreaTypeProvider"/>.
	/// </summary>
	internal class AreaTypeProvider : IAreaTypeProvider
	{
		/// <summary>
		/// Keyed by AreaType.Id with the default ordinal, case-sensitive comparison, so a lookup
		/// must match the id's case exactly.
		/// </summary>
		private readonly Dictionary<string, AreaType> _areaTypes;
		private readonly ILogger<AreaTypeProvider> _logger;

		public AreaTypeProvider(ILogger<AreaTypeProvider> logger)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));

			// build area types
			var areaTypes = BuildAreaTypes();
			// areaTypes is a lazy iterator, so this loop and the later ToDictionary each run
			// BuildAreaTypes again; the cached instances are fresh objects built from the same
			// fixed arguments as the ones checked here.
			foreach (var areaType in areaTypes)
			{
				// Any type over a limit stops construction, so no provider exists that holds an
				// oversized id; for example, a 33-character id throws here.
				if (areaType.Id.Length > 32)
				{
					throw new Exception("Max. area type identifier length exceeded");
				}

				if (areaType.DomainId.Length > 8)
				{
					throw new Exception("Max. domain length exceeded");
				}
			}

			// cache them to retain state
			_areaTypes = areaTypes.ToDictionary(x => x.Id);
		}

		public AreaType GetAreaType(string areaTypeId)
		{
			// Null and empty ids both raise ArgumentNullException, while an id that is well formed
			// but unknown returns null.
			if (string.IsNullOrEmpty(areaTypeId)) 
			{
				throw new ArgumentNullException(nameof(areaTypeId));
			}

			_logger.LogDebug("Received request for area type: {0}", areaTypeId);

			if (!_areaTypes.TryGetValue(areaTypeId, out var model))
			{
				return null;
			}

			return model;
		}
		
		public IReadOnlyList<AreaType> GetAreaTypes()
		{
			_logger.LogDebug("Received request for area types");

			// Copies the values into a new list on each call, so callers get a snapshot that
			// cannot alter the cache; Dictionary does not guarantee the order.
			return _areaTypes.Values.ToList().AsReadOnly();
		}

		/// <summary>
		/// The last list holds the same eight identifiers that CommandTypeProvider registers as
		/// area command types, and the domain "IP" fits within the 8-character limit.
		/// </summary>
		private IEnumerable<AreaType> BuildAreaTypes()
		{
			yield return new AreaType(
				AreaTypeConstants.AreaTypeId_AreaId,
				"IP",
				Resource.AreaTypeName_AREA,
				null,
				AreaTypeConstants.AreaFamily_IAreas,
				null,
				null,
				null,
				new[]
				{
					"AREA.ALARM.BURGLARYALARM",
					"AREA.ALARM.BURGLARYSUPERVISORY",
					"AREA.ALARM.BURGLARYTROUBLE",
					"AREA.ALARM.FIREALARM",
					"AREA.ALARM.FIRESUPERVISORY",
					"AREA.ALARM.FIRETROUBLE",
					"AREA.ALARM.GASALARM",
					"AREA.ALARM.GASSUPERVISORY",
					"AREA.ALARM.GASTROUBLE",
					"AREA.ALARM.PERSONALEMERGENCY",
					"AREA.ST.ALL_ON_ENTRY_DELAY",
					"AREA.ST.ALL_ON_EXIT_DELAY",
					"AREA.ST.ALL_ON_INSTANT_ARMED",
					"AREA.ST.AREA_ON",
					"AREA.ST.AREA_DISABLED",
					"AREA.ST.AREA_DISARMED",
					"AREA.ST.PART_ON_DELAY",
					"AREA.ST.PART_ON_ENTRY_DELAY",
					"AREA.ST.PART_ON_EXIT_DELAY",
					"AREA.ST.PART_ON_INSTANT",
					"AREA.ST.NOT_SET",
					"AREA.ST.UNKNOWN",
					"AREA.ST.RDY2ARM.READY",
					"AREA.ST.RDY2ARM.NOT_READY"
				},
				new[]
				{
					"INTRUSION_AREA",
					"INTRUSION_AREA_READY_TO_ARM"
				},
				new[]
				{
					"IArea_Active_Bell",
					"IArea_Silence_Bell",
					"IArea_ArmDisarm_All_On_Delay",
					"IArea_ArmDisarm_All_On_Instant",
					"IArea_ArmDisarm_Part_On_Delay",
					"IArea_ArmDisarm_Part_On_Instant",
					"IArea_ArmDisarm_Disarm_Area",
					"IArea_Reset_Sensors"
				});
		}
	}
}
