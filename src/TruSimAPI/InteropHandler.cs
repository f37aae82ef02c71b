/*
 * Dispatches each raw JSON message received from E6. It first reads only the top-level type, then
 * parses the same string again into the concrete class for that type and subtype. The result is
 * applied to the shared GameState: environment data, the armed flag, or a completed shot. Unknown
 * types, unknown subtypes and parse failures become UnhandledE6MessageException, which the outer
 * catch logs and passes to AppBase.TryToBreak.
 */
using System;

using Newtonsoft.Json;

using EnvironmentData = PRIBEVIO.E6.TruSimAPI.MessagesFromE6.DetailsSimCommand.EnvironmentData;
using Shot = PRIBEVIO.E6.TruSimAPI.MessagesFromE6.DetailsSimCommand.Shot;

namespace PRIBEVIO.E6.TruSimAPI;

using MessagesFromE6;

class InteropHandler : IBaseAPIHandler
{
    private readonly GameState StateMachine;

    public InteropHandler(GameState stateMachine)
    {
        StateMachine = stateMachine;
    }

    /// <summary>
    /// Parsing happens in two passes. Base exposes Type and SubType loosely, so the switch can
    /// choose the target class before the typed deserialization runs.
    /// </summary>
    public virtual void Handle(string raw)
    {
        try
        {
            Base baseMessage;

            try
            {
                baseMessage = JsonConvert.DeserializeObject<Base>(raw);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WARNING - Failed to parse base TRUSIM MESSAGE: raw: " + raw);
                // Wrapping the failure sends it to the outer catch below, so a message that cannot
                // be parsed is logged and reported there.
                throw new UnhandledE6MessageException(ex);
            }


            switch (baseMessage.Type)
            {
                default:
                    throw new UnhandledE6MessageException(baseMessage.Type);

                case BaseTypes.ACK:

                    // E6Controller will respond upon connection with an ACK for Handshake
                    Deserialize<BaseACK>(ref raw);
                    break;
                case BaseTypes.SimCommand:

                    // Reads SubType as a SimCommands value for the inner switch. The individual
                    // cases then parse the raw text again into their own classes.
                    var baseSim = DeserializeBase<BaseSimCommand>(ref raw);

                    switch (baseSim.SubType)
                    {
                        default:
                            throw new UnhandledE6MessageException(baseSim.SubType);

                        case SimCommands.EnvironmentDataModified:
                            var data = Deserialize<EnvironmentData>(ref raw);
                            StateMachine.CurrentGame.TruSimEnvironment = data;
                            break;

                        case SimCommands.Arm:
                            // Arm and Disarm are parsed only to check their shape. The result is
                            // discarded and only the armed flag changes.
                            Deserialize<BaseSimCommand>(ref raw);
                            StateMachine.ArmedForShot = true;
                            break;

                        case SimCommands.Disarm:
                            Deserialize<BaseSimCommand>(ref raw);
                            StateMachine.ArmedForShot = false;
                            break;

                        case SimCommands.PlayerDataModified:

                            // Player data is parsed but not applied to any state.
                            Deserialize<DetailsSimCommand.Player>(ref raw);
                            break;

                        case SimCommands.ShotComplete:

                            var complete = Deserialize<Shot>(ref raw);
                            // The completed shot is handed to the state machine, which owns what
                            // happens next.
                            StateMachine.SetTruSimShot(complete);

                            break;
                    }

                    break;
                case BaseTypes.Warning:
                    {
                        var warning = Deserialize<Warning>(ref raw);

                        // Two known SendShot warnings are tolerated, and every other warning goes
                        // to TryToBreak. Matching uses exact string equality on SubType and
                        // Details, so any difference in wording also sends the warning to
                        // TryToBreak.
                        if (warning.SubType == "SendShot" &&
                            warning.Details == "Command was ignored. Please ensure that E6 is in the correct state before sending this command.")
                        {
                            // a race condition that we have no control to fix...
                        }
                        else
                            if (warning.SubType == "SendShot" &&
                                    warning.Details == "E6 has calculated spin because none was set.")
                        {
                            // no spin was set... so we need to calculate spin... not a break.
                        }
                        else
                        {
                            AppBase.TryToBreak();
                        }
                    }
                    break;
            }
        }
        catch (UnhandledE6MessageException ex)
        {
            // Only UnhandledE6MessageException is caught here. Other exception types raised inside
            // the switch propagate out of Handle.
            Console.WriteLine("WARNING - Failed to parse message from E6 - attempting to log more details...");

            if (ex.InnerException != null)
            {
                Console.WriteLine("Inner exception type: " + ex.InnerException.GetType());
            }

            if (ex.UnknownValue != null)
            {
                Console.WriteLine("UnknownValue value type: " + ex.UnknownValue.GetType());
                Console.WriteLine("Unknown value: " + ex.UnknownValue);
            }

            Console.WriteLine(ex);

            AppBase.TryToBreak(ex);
        }
    }

    /// <summary>
    /// Typed parse with missing JSON members ignored. If it fails, the raw text is parsed again
    /// untyped, the original exception goes to TryToBreak, and it is then wrapped so Handle's outer
    /// catch reports it once more.
    /// </summary>
    private static T Deserialize<T>(ref string raw)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(raw, new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            });
        }
        catch (Exception ex)
        {
            JsonConvert.DeserializeObject(raw);
            AppBase.TryToBreak(ex);

            throw new UnhandledE6MessageException(ex);
        }
    }

    /// <summary>
    /// Follows the same failure path as Deserialize, but with default serializer settings.
    /// </summary>
    private static T DeserializeBase<T>(ref string raw)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(raw);
        }
        catch (Exception ex)
        {
            JsonConvert.DeserializeObject(raw);
            AppBase.TryToBreak(ex);

            throw new UnhandledE6MessageException(ex);
        }
    }
}
