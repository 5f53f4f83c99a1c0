/*
 * Two small contracts: one exposes a temporary-collapsed flag, the other a Guid Id.
 */
using System;

namespace Utilities.UserControls
{
  public interface IIsTemporaryCollapsed
  {
    bool IsTemporaryCollapsed { get; }
  }

  public interface IIdentifiable
  {
    Guid Id { get; }
  }
}
