/*
 * Adds an AutoMapper extension that maps every double or nullable double property on the
 * destination from the source property of the same name, rounded to a given number of decimal
 * places. The destination properties are scanned once, when the mapping is configured, and one
 * member rule is added for each match; the rounding runs on every map through the Round helper.
 * The same expression is returned, so further configuration can be chained.
 */
using AutoMapper;
using System;

namespace Sylavex.EngineeringService
{
    public static class AutoMapperExtensions
    {
        public static IMappingExpression<TSource, TDestination>
            MapDoublePrecision<TSource, TDestination>(
                this IMappingExpression<TSource, TDestination> mappingExpression,
                int decimalPlaces)
        {
            var properties = typeof(TDestination).GetProperties();
            foreach (var property in properties)
            {
                // Only exact double and double? types are matched, so float or decimal properties
                // keep their default mapping.
                if (property.PropertyType == typeof(double) ||
                    property.PropertyType == typeof(double?))
                {
                    // The source property is found by name through reflection on each map, so the
                    // source must expose it; a null double? stays null.
                    mappingExpression.ForMember(property.Name, opt =>
                    {
                        ((IProjectionMemberConfiguration<TSource, TDestination, object>)opt).MapFrom<double?>(
                            src => Round(
                                (double?)src.GetType().GetProperty(property.Name).GetValue(src),
                                decimalPlaces));
                    });
                }
            }
            return mappingExpression;
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 with 0 places gives 2, while
        /// 3.14159 with 2 places gives 3.14; decimalPlaces outside 0 to 15 makes Math.Round throw.
        /// </summary>
        private static double? Round(double? value, int decimalPlaces)
            => value == null ? null : Math.Round(value.Value, decimalPlaces);
    }

}
