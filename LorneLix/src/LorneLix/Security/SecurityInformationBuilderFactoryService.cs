/*
 * Holds the process-wide builder factory, starting with a
 * GenericSecurityInformationBuilderFactory; Set replaces it and rejects null, and the volatile
 * field lets other threads see a replacement at once.
 */
using System;

namespace lornelix.Security {
  public sealed class SecurityInformationBuilderFactoryService {
    private SecurityInformationBuilderFactoryService() {
    }

    private static volatile ISecurityInformationBuilderFactory _builderFactory = new GenericSecurityInformationBuilderFactory();


    public static ISecurityInformationBuilderFactory Get() {
      return _builderFactory;
    }

    public static void Set(ISecurityInformationBuilderFactory builderFactory) {
      if ( builderFactory == null ) {
        throw new ArgumentNullException("builderFactory");
      }
      _builderFactory = builderFactory;
    }
  }
}
