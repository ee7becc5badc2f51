using System;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The LoadinConfiguration objects store the configuration options for your product.
    /// </summary>
    /// <remarks>
    /// Internally, the LoadinConfiguration object is serialized into a compact XML format.
    /// Each of the Loadins support serialization and data persistence through the creation
    /// of properties in the LoadinConfiguration derived class.  All data that
    /// needs to be persisted will need to be made into public variables.
    /// </remarks>
    [Serializable]
    public abstract class LoadinConfiguration : XmlSerializerBase
    {
        // Boolean to let us know if we're just comparing 2 configurations so we don't
        // waste time with comparisons of properties that we don't really care about
        // when we're just doing a comparison.
        private Boolean m_PerformingEquals = false;

        /// <summary>
        /// Gets or sets the Product Id.
        /// </summary>
        /// <remarks> </remarks>
        [System.Xml.Serialization.XmlIgnore]
        public ProductId Product { get; set; }

        protected LoadinConfiguration() : base()
        {
        }

        protected LoadinConfiguration(Tracing tracer, ProductId product)
            : base(tracer)
        {
            Product = product;
        }

        /// <summary>
        /// Gives other types in this assembly access to the protected copy logic of the base class.
        /// </summary>
        internal void InternalCopyFrom(LoadinConfiguration config)
        {
            base.CopyFrom(config);
        }

        /// <summary>
        /// Tests to see if this class is equal to the one that is passed in.
        /// </summary>
        /// <param name="obj">Any Object.</param>
        /// <returns>true if equal.</returns>
        /// <remarks>
        /// You can override the EvaluateProperty method to change the way
        /// that each property is evaluated.
        /// </remarks>
        public override bool Equals(object obj)
        {
            LoadinConfiguration config = obj as LoadinConfiguration;

            if (config == null)
            {
                return false;
            }

            // The flag is instance state, so concurrent Equals calls, or Equals running at the
            // same time as another property evaluation, interfere with each other. If the
            // evaluation throws, the flag stays set.
            m_PerformingEquals = true;
            Boolean retVal = EvaluatePropertyChanges(config);
            m_PerformingEquals = false;

            return retVal;
        }

        /// <summary>
        /// Decides which properties take part in a comparison.
        /// </summary>
        protected override bool EvaluateProperty(PropertyInfo property)
        {
            // if this is an equals test, then return TRUE so that every property gets
            // evaluated.  This makes it so that objects that do extremely lazy
            // initialization of their collections do not falsely present themselves as
            // if they are actually different when they really are equal.
            if (m_PerformingEquals)
            {
                // Every property is compared during Equals, so an empty collection and one not yet
                // created are not reported as a difference.
                return true;
            }

            // else, leave the value as passed
            return base.EvaluateProperty(property);
        }
    }

    /// <summary>
    /// 
    /// When a class is derived from this class, it indicates this LoadIn supports
    /// understanding a server configuration.  This class makes it easier to manage data
    /// objects that should be visible to a LoadIn running on the server.  When this class
    /// is derived from, it becomes possible for the host framework to populate the
    /// LoadinConfiguration object with data when initialized or
    /// LoadinConfigChanged is called.
    /// </summary>
    public abstract class ServerLoadinConfiguration : LoadinConfiguration
    {
        protected ServerLoadinConfiguration() : base()
        {
        }

        protected ServerLoadinConfiguration(Tracing tracer, ProductId product)
            : base(tracer, product)
        {
        }
    }

    /// <summary>
    /// 
    /// When a class is derived from this class, it indicates this LoadIn supports
    /// understanding a console configuration.  This class makes it easier to manage data
    /// objects that should be visible to a LoadIn running on the console.  When this class
    /// is derived from, it becomes possible for the host framework to populate the
    /// LoadinConfiguration object with data when initialized or
    /// LoadinConfigChanged is called.
    /// </summary>
    public abstract class ConsoleLoadinConfiguration : LoadinConfiguration
    {
        protected ConsoleLoadinConfiguration() : base()
        {
        }

        protected ConsoleLoadinConfiguration(Tracing tracer, ProductId product)
            : base(tracer, product)
        {
        }
    }
}
