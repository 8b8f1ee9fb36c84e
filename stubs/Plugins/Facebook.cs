// Stand-in (empty namespace) for the Facebook SDK for Unity, so that the scripts' using
// Facebook.Unity builds without the SDK.

namespace Facebook.Unity
{
}
