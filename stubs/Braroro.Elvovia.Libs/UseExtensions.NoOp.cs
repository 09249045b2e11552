// Stand-in for the in-house framework's building blocks that register nothing the project calls
// (Braroro.Elvovia.Libs.IO, TC.Libs.PubSub, TC.Libs.DataModels.Protobuf, TC.Libs.Mapping.AutoMapper,
// TC.Libs.Rest.Microsoft, TC.Libs.Rest.OAuth2; not served by any registry): each Use call hands the
// factory back unchanged.
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.Libs.IO
{
    public static class IODependencyFactoryExtensions
    {
        public static IDependencyFactory UseIO(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}

namespace Braroro.Elvovia.TC.Libs.PubSub
{
    public static class PubSubDependencyFactoryExtensions
    {
        public static IDependencyFactory UsePubSub(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Protobuf
{
    public static class ProtobufDependencyFactoryExtensions
    {
        public static IDependencyFactory UseProtobuf(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}

namespace Braroro.Elvovia.TC.Libs.Mapping.AutoMapper
{
    public static class AutoMapperDependencyFactoryExtensions
    {
        public static IDependencyFactory UseAutoMapper(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.Microsoft
{
    public static class MicrosoftRestDependencyFactoryExtensions
    {
        public static IDependencyFactory UseMicrosoftRestClient(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.OAuth2
{
    public static class OAuth2DependencyFactoryExtensions
    {
        public static IDependencyFactory UseRestOAuth2(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}
