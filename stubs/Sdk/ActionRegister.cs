// Stand-in for the connector host's SDK: the host's register of a connector's action providers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk
{
    /// <summary>
    /// Keeps every registration, so several providers of one interface live side by side.
    /// </summary>
    public class ActionRegister : Service.IConnectorActions, Client.IConnectorActions
    {
        /// <summary>
        /// One registered provider.
        /// </summary>
        public class Registration
        {
            public Type Interface { get; set; }

            public Type Implementation { get; set; }

            public Func<object> Factory { get; set; }

            /// <summary>
            /// The provider's ActionDescriptor, or null.
            /// </summary>
            public ActionDescriptorAttribute Descriptor
            {
                get { return Implementation.GetCustomAttribute<ActionDescriptorAttribute>(); }
            }
        }

        public List<Registration> Registrations { get; } = new List<Registration>();

        public void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface
        {
            Registrations.Add(new Registration { Interface = typeof(TInterface), Implementation = typeof(TImplementation), Factory = () => factory() });
        }

        /// <summary>
        /// Creates the provider of an interface; with descriptor_id, the one whose ActionDescriptor has that id.
        /// </summary>
        public TInterface Create<TInterface>(string descriptor_id = null)
        {
            var registration = Registrations.FirstOrDefault(r => r.Interface == typeof(TInterface)
                && (descriptor_id == null || string.Equals(r.Descriptor?.Id, descriptor_id, StringComparison.OrdinalIgnoreCase)));
            if (registration == null)
                throw new KeyNotFoundException($"No provider of {typeof(TInterface).Name} is registered" + (descriptor_id == null ? "" : $" with id '{descriptor_id}'"));
            return (TInterface)registration.Factory();
        }
    }
}
