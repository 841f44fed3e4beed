/*
 * Declares the value sets used to describe SmartObject definitions, associations, property
 * mappings, service joins, requirement levels, property types and method kinds. No member in any
 * of these enums has an explicit value, so each member's number is its zero-based position in its
 * list.
 */
using System;

namespace SourceCode.SmartObjects.Runtime
{
    public enum SmartObjectDefinitionMode
    {
        Simple,
        Advanced
    }

    public enum SmartObjectDefinitionType
    {
        User,
        LookUp,
        System,
        Composite,
        OutOfBoxReport,
        None,
		Internal,
		WorkflowAnalytics
    }

    public enum AssociationType
    {
        OneToOne,
        OneToMany,
        ManyToOne,
        ManyToMany
    }

    public enum PropertyMappingType
    {
        None,
        Property,
        Value,
        System,
        Parameter
    }

    public enum ServiceJoinType
    {
        inner,
        outer
    }

    public enum ServiceJoinScope
    {
        none,
        left,
        right,
        full
    }

    public enum RequiredType
    {
        Default,
        Required,
        Optional
    }
    /// <summary>
    /// Inserting or reordering members shifts the numbers of those after them, so a stored or cast
    /// integer would then name a different type; for example Decimal is 3 and Time is 15.
    /// </summary>
    public enum PropertyDefinitionType
    {
        Text,
        Memo,
        Number,
        Decimal,
        Autonumber,
        YesNo,
        DateTime,
        Image,
        File,
        HyperLink,
        MultiValue,
        XML,
        Guid,
        AutoGuid,
        Date,
        Time
    }
    public enum MethodDefinitionType
    {
        read,
        create,
        update,
        delete,
        list,
        execute
    }
}
