// The start: does the host's part. It starts the server replacement, makes the app, sets the current order from the
// file given, opens the checkout on the device stand-in and hands it standard input.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Android.App;
using Frontend;
using Frontend.Activities.DigitalOrdering;
using Replacement;
using TorriDor;
using TorriDor.Modules.DigitalOrdering;

var input = JsonSerializer.Deserialize<CheckoutInput>(File.ReadAllText(args[0]), new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
new ServerReplacement(input.Cards);
new MainApplication().OnCreate();
LpBackend.Instance.DOEngine.CurrentOrder = new DOOrder(input.Zone, new DOProcess { Type = input.Process }, input.Address, input.Subtotal);
Device.Start(new DigitalOrderingCheckoutActivity());
Device.Shell();

record CheckoutInput(DOProcess.Types Process, string Address, decimal Subtotal, DOZone Zone, List<string> Cards);
