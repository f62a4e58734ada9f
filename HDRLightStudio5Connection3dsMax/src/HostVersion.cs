/*
 * Holds host and build identifier strings as public static fields that any code can read or
 * reassign.
 */
namespace HDRLightStudio5Connection3dsMax
{
  public class HostVersion
  {
    public static string HostString = "3dsMax2017";
    public static string BuildDate = "2016.1208";
  }
}
