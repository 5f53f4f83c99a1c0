/*
 * Namespaces that other parts import (Utilities.Logging in 007's KanteViewModel,
 * Utilities.GeometryLogic in 021's VideoBildAnalyzer) but from which they use no type. A namespace
 * exists in an assembly only through a type, so each holds one empty internal marker.
 */
namespace Utilities.Logging
{
  internal static class NamespaceMarker
  {
  }
}

namespace Utilities.GeometryLogic
{
  internal static class NamespaceMarker
  {
  }
}
