/*
 * Describes a custom filter: the entity type to filter, the property names to hide and to add, and
 * the criteria, name and save flag set later. Create builds it through DevExpress ViewModelSource,
 * whose generated subclass can override the virtual properties to raise change notification; the
 * protected constructor steers callers to Create.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;

namespace Galvalia
{
    public class CustomFilterViewModel
    {
        public static CustomFilterViewModel Create(Type entityType,
   IEnumerable<string> hiddenProperties, IEnumerable<string> additionalProperties)
        {
            return ViewModelSource.Create(() => new CustomFilterViewModel(entityType, hiddenProperties, additionalProperties));
        }

        /// <summary>
        /// Keeps the three arguments exactly as passed, with no null checks; the two sequences are
        /// stored by reference, not copied.
        /// </summary>
        protected CustomFilterViewModel(Type entityType,
    IEnumerable<string> hiddenProperties, IEnumerable<string> additionalProperties) {
            EntityType = entityType; HiddenProperties = hiddenProperties; AdditionalProperties = additionalProperties;
        }
        public Type EntityType { get; private set; }

        public IEnumerable<string> HiddenProperties { get; private set; }

        public IEnumerable<string> AdditionalProperties { get; private set; }
        public virtual bool Save { get; set; }

        public virtual CriteriaOperator FilterCriteria { get; set; }

        public virtual string FilterName { get; set; }
    }
}
