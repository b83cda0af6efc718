/*
 * The social platform interface plus a Logout call, visible only within this assembly.
 */
using UnityEngine.SocialPlatforms;

internal interface MutantSocialPlatform : ISocialPlatform {
  void Logout();
}
