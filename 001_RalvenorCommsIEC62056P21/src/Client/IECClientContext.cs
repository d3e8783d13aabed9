using System;
using Ralvenor.Comms.IEC62056P21.App;
using Ralvenor.Comms.IEC62056P21.SymFile;

namespace Ralvenor.Comms.IEC62056P21.Client
{
    /// <summary>
    /// The startup configuration context for the IEC62056 usage
    /// </summary>
    public class IECClientContext
    {
        /// <summary>
        /// Creates a new application context.
        /// Note: Allways call this function to get a new App-Context!
        /// </summary>
        /// <returns></returns>
        public IECAppContext CreateAppContext()
        {
            // IOContext and PTContext are copied so each app context can change them alone.
            // UserData is shared by reference. Throws if either context is null. SymbolContext is
            // not carried over.
            return new IECAppContext()
            {
                IOContext = IOContext.DeepCopy(),
                PTContext = PTContext.DeepCopy(),
                UserData = UserData
            };
        }

        public IECClientContext DeepCopy()
        {
            // Unlike CreateAppContext, this copies SymbolContext, and a null SymbolContext stays
            // null. UserData is still shared.
            return new IECClientContext()
            {
                IOContext = IOContext.DeepCopy(),
                PTContext = PTContext.DeepCopy(),
                UserData = UserData,
                SymbolContext = SymbolContext?.DeepCopy()
            };
        }

        /// <summary>
        /// Get or set the communication context
        /// </summary>
        /// <value>
        /// The io context.
        /// </value>
        public IECIOContext IOContext { get; set; }

        /// <summary>
        /// Get or sets the protocol context
        /// </summary>
        /// <value>
        /// The pt context.
        /// </value>
        public IECPTContext PTContext { get; set; }

        /// <summary>
        /// Gets or sets user data.
        /// This object can be used to carry data which is
        /// usefull for a application.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        public Object UserData { get; set; }

        /// <summary>
        /// Optional symbol context
        /// </summary>
        /// <value>
        /// The symbol context.
        /// </value>
        public IECSymContext SymbolContext { get; set; }

        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Gives the type name only, not any settings.
            return base.ToString();
        }
    }
}
