/*
 * Declares a manager that holds the current controller, DALI line, comms interface and query
 * helper. Its StartUpdateSource and bool-returning UpdateSource overloads each take a controller
 * and line, and optionally a comms interface.
 */
namespace Dali.Common
{
  using Lorsalix.App.Common;

  using Dali.Data;

  using RenleLio;

  public interface ICommsManager
  {
    ControllerInfo Controller { get; }

    DaliLine Line { get; }

    Comms CommsInterface { get; }

    DaliQueryHelper QueryHelper { get; }

    void StartUpdateSource(ControllerInfo controller, DaliLine line);

    void StartUpdateSource(ControllerInfo controller, DaliLine line, Comms commsInterface);

    bool UpdateSource(ControllerInfo controller, DaliLine line, Comms commsInterface);

    bool UpdateSource(ControllerInfo controller, DaliLine line);
  }
}
