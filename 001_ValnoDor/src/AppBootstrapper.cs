using Caliburn.Micro;
using RestSharp;
using SelviVel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Windows;
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.Models.Helpers;
using ValnoDor.ViewModels;

namespace ValnoDor
{
    /// <summary>
    /// Builds the MEF container over the program's assemblies, adds the shared instances that
    /// nothing exports, and shows the shell.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private const string AllowNull = "__allow__null__";
        private CompositionContainer _container;

        public AppBootstrapper()
        {
            Initialize();
        }

        /// <summary>
        /// The container is thread-safe, since login and capture work resolve services off the UI
        /// thread.
        /// </summary>
        protected override void Configure()
        {
            _container = new CompositionContainer(new AggregateCatalog(AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>()), true);

            var batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            batch.AddExportedValue<IDictionary<string, object>>("Session", new Dictionary<string, object>());
            batch.AddExportedValue(new LaunchMonitor());
            batch.AddExportedValue(new PhoneCodes());
            _container.Compose(batch);
        }

        /// <summary>
        /// The key AllowNull asks by type and gets null when nothing is there; so does RestClient,
        /// which each request then builds for itself.
        /// </summary>
        protected override object GetInstance(Type serviceType, string key)
        {
            string contract = string.IsNullOrEmpty(key) || key == AllowNull ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = _container.GetExportedValues<object>(contract);

            if (exports.Any())
                return exports.First();
            if (key == AllowNull || serviceType == typeof(RestClient))
                return null;

            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return _container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
        }

        protected override void BuildUp(object instance)
        {
            _container.SatisfyImportsOnce(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // App.config names its folders relative to the program, so the working directory is
            // moved there, after the arguments (file paths) are made absolute.
            IoC.Get<IDictionary<string, object>>("Session")["StartUpArgs"] = Array.ConvertAll(e.Args, Path.GetFullPath);
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The force-plate settings page and the account sync read and write the plates'
            // configuration in the user's application data; a first start puts the shipped one there.
            var plates = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALDAVIKForcePlates")).FullName;
            if (!File.Exists(Path.Combine(plates, "config.xml")))
                File.Copy(System.Configuration.ConfigurationManager.AppSettings["resources"] + "config.xml", Path.Combine(plates, "config.xml"));
            MapperBindings.RegisterBindings();
            DisplayRootViewFor<ShellViewModel>();
        }
    }
}
