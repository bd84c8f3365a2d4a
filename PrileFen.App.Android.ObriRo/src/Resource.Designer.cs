using _Microsoft.Android.Resource.Designer;

namespace PrileFen.App.Android.ObriRo
{
    public class Resource : ResourceConstant
    {
    }
}
