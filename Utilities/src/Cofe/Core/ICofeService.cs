/*
 * Marker for the services of the Cofe core (such as ParamParser); it carries no members of its
 * own, the implementing interfaces name what each service offers.
 */
namespace Cofe.Core
{
  public interface ICofeService
  {
  }
}
