/*
 * Extends the MVC drop-down item so each option can carry a typed extra value alongside its string
 * Value.
 */
using System.Web.Mvc;

namespace OBUCare.Web.Infrastructure
{
    /// <summary>
    /// 扩充SelectListItem
    /// </summary>
    /// <typeparam name="T">任意类型</typeparam>
    public class ExtendedSelectListItem<T> : SelectListItem
    {
        private T _extendedValue;
        /// <summary>
        /// 扩展值（除了Value属性以外存储值）
        /// </summary>
        public T ExtendedValue { get { return this._extendedValue; } set { this._extendedValue = value; } }
    }
}
