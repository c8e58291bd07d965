/*
 * Records ErrorInformation per entity object and per property name, in a ConditionalWeakTable
 * keyed by the entity itself. Entity-wide errors go under the empty-string key. Property-level
 * calls first turn a selector expression into a name through PropertyHelper and then use that name
 * as the key. The public methods all pass through the three private helpers, and every table
 * access happens under one lock. Clearing stores null through the set path instead of removing the
 * key.
 */
using LorneLix.Extensions;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace LorneLix.ErrorRecording
{
    public class ErrorRecorder
    {
        /// <summary>
        /// The entity-wide entry is kept apart from any per-property entries of the same entity.
        /// </summary>
        public void SetErrorInformation<T>(T entity, ErrorInformation errorInfo)
        {
            SetErrorInformationInternal<T>(entity, _propertyNameWhenNoPropertyNameSupplied, errorInfo);
        }
        public ErrorInformation GetErrorInformation<T>(T entity)
        {
            return GetErrorInformationInternal<T>(entity, _propertyNameWhenNoPropertyNameSupplied);
        }
        public void ClearErrorInformation<T>(T entity)
        {
            ClearErrorInformationInternal<T>(entity, _propertyNameWhenNoPropertyNameSupplied);
        }

        /// <summary>
        /// The selector is never compiled or run; only the name derived from it is used, so any two
        /// selectors that give the same name share one entry.
        /// </summary>
        public void SetErrorInformationForProperty<T, TProperty>(T entity, Expression<Func<T, TProperty>> propertySelector, ErrorInformation errorInfo)
        {
            string propertyName = PropertyHelper.GetPropertyName(propertySelector);
            SetErrorInformationInternal(entity, propertyName, errorInfo);
        }
        public ErrorInformation GetErrorInformationForProperty<T, TProperty>(T entity, Expression<Func<T, TProperty>> propertySelector)
        {
            string propertyName = PropertyHelper.GetPropertyName(propertySelector);
            return GetErrorInformationInternal(entity, propertyName);
        }
        public void ClearErrorInformationForProperty<T, TProperty>(T entity, Expression<Func<T, TProperty>> propertySelector)
        {
            string propertyName = PropertyHelper.GetPropertyName(propertySelector);
            ClearErrorInformationInternal<T>(entity, propertyName);
        }

        private void SetErrorInformationInternal<T>(T entity, string propertyName, ErrorInformation errorInfo)
        {
            // The lock makes the lookup, the creation of the inner dictionary and the write one
            // step, because a plain Dictionary is not thread-safe.
            lock (_errorInformation)
            {
                // The first error recorded for an entity creates its per-property dictionary.
                if (_errorInformation.TryGetValue(entity, out Dictionary<string, ErrorInformation> propertyInformation) == false)
                {
                    propertyInformation = new Dictionary<string, ErrorInformation>();
                    _errorInformation.Add(entity, propertyInformation);
                }

                propertyInformation.TryAdd(propertyName, errorInfo, true);
            }
        }
        private ErrorInformation GetErrorInformationInternal<T>(T entity, string propertyName)
        {
            lock (_errorInformation)
            {
                // The result is null when the entity has no record, when the name was never set,
                // or when it was cleared.
                if (_errorInformation.TryGetValue(entity, out Dictionary<string, ErrorInformation> propertyInformation) == false)
                {
                    return null;
                }
                propertyInformation.TryGetValue(propertyName, out ErrorInformation errorInfo);
                return errorInfo;
            }
        }
        private void ClearErrorInformationInternal<T>(T entity, string propertyName)
        {
            SetErrorInformationInternal<T>(entity, propertyName, null);
        }

        /// <summary>
        /// The table holds keys weakly, so an entity's records go away once it is collected. Keys
        /// compare by reference, so equal but distinct objects keep separate records.
        /// </summary>
        private readonly ConditionalWeakTable<object, Dictionary<string, ErrorInformation>> _errorInformation = new ConditionalWeakTable<object, Dictionary<string, ErrorInformation>>();
        private static readonly string _propertyNameWhenNoPropertyNameSupplied = string.Empty;
    }
}
