using System;
using System.CodeDom.Compiler;
using System.Diagnostics.Contracts;

namespace LorneLix.Configuration
{
    #region IConfigurationPersister Contracts

    [ContractClassFor( typeof( IConfigurationPersister ) )]
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    public abstract class IConfigurationPersisterContract : IConfigurationPersister, IDisposable
    {
        #region Implementation of IDisposable

        void IDisposable.Dispose()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Implementation of IConfigurationPersister

        IDisposable IConfigurationPersister.RegisterForPersistence<T>( ConfigurationKey<T> key, IConfigurable<T> configurableObject )
        {
            throw new NotImplementedException();
        }

        IDisposable IConfigurationPersister.RegisterForConfigurationChange<T>( ConfigurationKey<T> key, Action<ConfigurationKey<T>,T> configurationChangedCallback )
        {
            throw new NotImplementedException();
        }

        void IConfigurationPersister.ChangeConfiguration<T>( ConfigurationKey<T> key, T configuration )
        {
            throw new NotImplementedException();
        }

        Maybe<T> IConfigurationPersister.GetConfiguration<T>( ConfigurationKey<T> key )
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion
}
