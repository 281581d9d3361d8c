using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using ValnoDor.DAL;

// The tests share one in-memory database, Caliburn's IoC and the configuration file; Effort
// also builds its row types at run time, which Mono does not do safely from parallel tests.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ValnoDor.Tests.Logic
{
    /// <summary>
    /// Named by App.config, so EF loads it before the first context. EF's net40 build, the one that
    /// runs under Mono, has its own copies of the schema attributes and misses the framework ones
    /// that the entities carry ([ForeignKey], [DatabaseGenerated], [NotMapped]); this hands them
    /// to EF, as its own types, through TypeDescriptor.
    /// </summary>
    public class EffortConfiguration : DbConfiguration
    {
        public EffortConfiguration()
        {
            // The context's entity types and their bases.
            var types = typeof(CALDAVIKContext).GetProperties().Select(p => p.PropertyType.GetGenericArguments().FirstOrDefault()).Where(t => t != null)
                .SelectMany(t => new[] { t, t.BaseType, t.BaseType.BaseType, t.BaseType.BaseType?.BaseType }).Where(t => t != null && t != typeof(object)).Distinct();
            foreach (var type in types)
                TypeDescriptor.AddProvider(new Provider(TypeDescriptor.GetProvider(type)), type);
            // Naming this class skips EF's search of the program for a DbConfiguration, after which
            // Mono no longer lists the types whose fields are WPF types; the same search is made here.
            try { typeof(CALDAVIKContext).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { e.Types.Where(t => t != null).Any(t => t.IsSubclassOf(typeof(DbConfiguration))); }
        }

        class Provider : TypeDescriptionProvider
        {
            public Provider(TypeDescriptionProvider parent) : base(parent) { }
            public override ICustomTypeDescriptor GetTypeDescriptor(Type type, object instance) => new Descriptor(base.GetTypeDescriptor(type, instance));
        }

        class Descriptor : CustomTypeDescriptor
        {
            public Descriptor(ICustomTypeDescriptor parent) : base(parent) { }
            public override PropertyDescriptorCollection GetProperties() => new PropertyDescriptorCollection(base.GetProperties().Cast<PropertyDescriptor>()
                .Select(p => TypeDescriptor.CreateProperty(p.ComponentType, p, p.Attributes.Cast<Attribute>().Select(AsEf).Where(a => a != null).ToArray())).ToArray());
        }

        static Attribute AsEf(Attribute a)
        {
            object Value(string name) => a.GetType().GetProperty(name).GetValue(a);
            switch (a.GetType().Name)
            {
                case nameof(ForeignKeyAttribute): return new ForeignKeyAttribute((string)Value("Name"));
                case nameof(DatabaseGeneratedAttribute): return new DatabaseGeneratedAttribute((DatabaseGeneratedOption)(int)Value("DatabaseGeneratedOption"));
                case nameof(NotMappedAttribute): return new NotMappedAttribute();
                default: return null;
            }
        }
    }
}
