/*
 * Exposes ErrorRecorder operations as extension methods on any object, so error information can be
 * set, read and cleared either for a whole entity or for one of its properties. Every call
 * forwards to a single static ErrorRecorder shared by all callers, so every caller sees the same
 * recorded state for a given entity. The property variants take an expression that selects the
 * property instead of a property name string.
 */
#region Usings

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using LorneLix.ErrorRecording;

#endregion

namespace LorneLix.Extensions
{
    public static class ErrorRecordingExtensions
    {
        #region Fields
        /// <summary>
        /// This instance is created once, with the type, and is shared by all callers and threads.
        /// Any thread safety depends on ErrorRecorder itself.
        /// </summary>
        private static readonly ErrorRecorder _recorder = new ErrorRecorder();
        #endregion

        #region Methods

        public static void SetErrorInformation<T>(this T entity, ErrorInformation errorInfo)
        {
            _recorder.SetErrorInformation(entity, errorInfo);
        }

        public static ErrorInformation GetErrorInformation<T>(this T entity)
        {
            return _recorder.GetErrorInformation(entity);
        }

        public static void ClearErrorInformation<T>(this T entity)
        {
            _recorder.ClearErrorInformation(entity);
        }

        /// <summary>
        /// Passing an expression keeps the property reference checked at compile time.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static void SetErrorInformationForProperty<T, TProperty>(
            this T entity,
            Expression<Func<T, TProperty>> propertySelector,
            ErrorInformation errorInfo)
        {
            _recorder.SetErrorInformationForProperty(entity, propertySelector, errorInfo);
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static ErrorInformation GetErrorInformationForProperty<T, TProperty>(
            this T entity,
            Expression<Func<T, TProperty>> propertySelector)
        {
            return _recorder.GetErrorInformationForProperty(entity, propertySelector);
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static void ClearErrorInformationForProperty<T, TProperty>(
            this T entity,
            Expression<Func<T, TProperty>> propertySelector)
        {
            _recorder.ClearErrorInformationForProperty(entity, propertySelector);
        }

        #endregion
    }
}
