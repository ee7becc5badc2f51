/*
 * Converts alerts, alert models, alert infos, behaviours, model ids and bare status values to
 * nested ServerEventInfo entries and back. Each Put stores its value under the caller's name with
 * a type prefix, and the matching Get adds the same prefix, so a value must be read with the
 * getter paired to its Put. Composite values nest: an Alert holds an AlertInfo, which holds an
 * AlertModelId, and an AlertModel holds an AlertBehaviour and an AlertModelId. Model ids are
 * flattened to a "product:type" string. Alerts, alert models and bare statuses share the
 * "__alertModel__" prefix, so using the same name for two of them writes one key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Common.Alerts
{
    public static class AlertEventConversionExtensions
    {
        public static void Put(this ServerEventInfo info, string name, Alert alert)
        {
            name = "__alertModel__" + name;
            var data = new ServerEventInfo();
            data["time"] = alert.DateTime;
            data["id"] = alert.Id.Value;
            // Goes through the AlertInfo overload, so inside data the key becomes
            // "__alertInfo__info"; GetAlert's GetAlertInfo("info") adds the same prefix to find
            // it.
            data.Put("info", alert.Info);
            // The status enum is stored as its int value and read back with Get<Alert.EStatus>.
            data["status"] = (int)alert.Status;
            info[name] = data;
        }

        /// <summary>
        /// Returns null when no entry exists under the prefixed name, so callers must handle a
        /// missing alert.
        /// </summary>
        public static Alert GetAlert(this ServerEventInfo info, string name)
        {
            name = "__alertModel__" + name;
            if (!info.Has(name))
            {
                return null;
            }
            var data = info.Get<ServerEventInfo>(name);
            var id = new AlertId(data.Get<long>("id"));
            var time = data.Get<DateTime>("time");
            var alertInfo = data.GetAlertInfo("info");
            var status = data.Get<Alert.EStatus>("status");
            // The constructor takes no status, so the stored status is applied afterwards.
            var result = new Alert(id, alertInfo, time);
            result.Status = status;
            return result;
        }

        public static void Put(this ServerEventInfo info, string name, AlertModel model)
        {
            name = "__alertModel__" + name;
            var data = new ServerEventInfo();
            data.Put("behaviour", model.AlertBehaviour);
            data.Put("id", model.AlertModelId);
            data["description"] = model.LongDescription;
            // Only the owner's name is kept; GetAlertModel rebuilds the user from it through
            // GetUser and the product list.
            data["owner"] = model.Owner.Name;
            data["severity"] = (int)model.Severity;
            data["name"] = model.ShortName;
            info[name] = data;
        }

        public static AlertModel GetAlertModel(this ServerEventInfo info, string name, IEnumerable<ProductInfo> products)
        {
            name = "__alertModel__" + name;
            if (!info.Has(name))
            {
                return null;
            }
            var data = info.Get<ServerEventInfo>(name);
            var behaviour = data.GetAlertBehaviour("behaviour");
            // GetAlertModelId adds its own prefix, matching the AlertModelId overload used for
            // "id" in Put.
            var id = data.GetAlertModelId("id");
            // Holds the value written from LongDescription and passes it as the constructor's
            // sixth argument.
            var shortDescription = data.Get<string>("description");
            var owner = data.GetUser("owner", products);
            var severity = data.Get<AlertModel.ESeverity>("severity");
            var shortName = data.Get<string>("name");
            // The model id is split back into its product and alert type parts for the
            // constructor.
            return new AlertModel(id.ProductId, id.AlertTypeId, owner, severity, shortName, shortDescription, behaviour);
        }

        public static void Put(this ServerEventInfo info, string name, AlertInfo alert)
        {
            name = "__alertInfo__" + name;
            var data = new ServerEventInfo();
            data["description"] = alert.Description;
            data.Put("id", alert.ModelId);
            // Workstation ids are stored as their guids in a list under "workstations";
            // GetAlertInfo wraps each guid in a new WorkstationId.
            data.Put(alert.WorkstationIds.Select(w => w.guid), "workstations");
            info[name] = data;
        }

        public static AlertInfo GetAlertInfo(this ServerEventInfo info, string name)
        {
            name = "__alertInfo__" + name;
            // Unlike GetAlert and GetAlertModel, there is no Has check here before reading the
            // entry.
            var data = info.Get<ServerEventInfo>(name);
            var id = data.GetAlertModelId("id");
            var workstationIDs = data.GetList<Guid>("workstations").Select(g => new WorkstationId(g)).ToList();
            var description = data.Get<string>("description");
            return new AlertInfo(id, workstationIDs, description);
        }

        public static void Put(this ServerEventInfo info, string name, AlertBehaviour behaviour)
        {
            name = "__alertBehaviour__" + name;
            var data = new ServerEventInfo();
            // Stays null when behaviour is null or TryGetDestinations leaves it null; the ?? below
            // then writes an empty list.
            IList<string> emailDestinations = null;
            if (behaviour != null)
            {
                // Flags are written only when present, so a null behaviour produces an entry
                // holding just the empty email list.
                if (behaviour.ContainsAction(AlertBehaviour.EActionType.addToHistory))
                {
                    data["addToHistory"] = true;
                }
                if (behaviour.ContainsAction(AlertBehaviour.EActionType.showInConsole))
                {
                    data["showInConsole"] = true;
                }
                behaviour.TryGetDestinations(AlertBehaviour.EActionType.emailAlerts, out emailDestinations);
            }
            // Written even when empty, since the reader expects the list.
            data.Put(emailDestinations ?? new List<string>(), "email");
            info[name] = data;
        }

        public static AlertBehaviour GetAlertBehaviour(this ServerEventInfo info, string name)
        {
            name = "__alertBehaviour__" + name;
            var data = info.Get<ServerEventInfo>(name);
            // Flags are only written when true; an absent key reads back as false.
            bool addToHistory;
            bool showInConsole;
            data.TryGetValue("addToHistory", out addToHistory);
            data.TryGetValue("showInConsole", out showInConsole);

            var result = new AlertBehaviour();
            if (addToHistory)
            {
                result.AddAction(AlertBehaviour.EActionType.addToHistory, null);
            }
            if (showInConsole)
            {
                result.AddAction(AlertBehaviour.EActionType.showInConsole, null);
            }
            // Each stored address becomes its own emailAlerts action carrying that address, so two
            // addresses give two actions.
            foreach (var email in data.GetList<string>("email"))
            {
                result.AddAction(AlertBehaviour.EActionType.emailAlerts, email);
            }
            return result;
        }

        public static void Put(this ServerEventInfo info, string name, AlertModelId id)
        {
            name = "__alertmodelid__" + name;
            // For example, a product id whose string form is "p1" and alert type 7 give "p1:7";
            // the reader splits on ':', so the product id text must contain no ':' for the round
            // trip to hold.
            string data = id.ProductId + ":" + id.AlertTypeId;
            info[name] = data;
        }

        public static AlertModelId GetAlertModelId(this ServerEventInfo info, string name)
        {
            name = "__alertmodelid__" + name;
            string data = info.Get<string>(name);
            var parts = data.Split(':');
            var productId = new ProductId(parts[0]);
            // int.Parse throws FormatException if the text after the colon is not an integer.
            int alertTypeId = int.Parse(parts[1]);
            return new AlertModelId(productId, alertTypeId);
        }

        /// <summary>
        /// Rebuilds an owner from its stored name: the first product whose DisplayName equals it
        /// gives a LoadinUser, and any other name gives a plain User.
        /// </summary>
        private static User GetUser(this ServerEventInfo info, string name, IEnumerable<ProductInfo> products)
        {
            string username = info.Get<string>(name);
            var product = products.Where((p) => username == p.DisplayName).FirstOrDefault();
            if (product != null)
            {
                return new LoadinUser(product);
            }
            else
            {
                return new User(username);
            }
        }

        /// <summary>
        /// Shares the "__alertModel__" prefix with the Alert and AlertModel overloads, so a name
        /// used for one of those cannot also hold a status.
        /// </summary>
        public static void Put(this ServerEventInfo info, string name, int newStatus)
        {
            name = "__alertModel__" + name;
            info[name] = newStatus;
        }

        public static int GetAlertStatus(this ServerEventInfo info, string name)
        {
            name = "__alertModel__" + name;
            return info.Get<int>(name);
        }
    }
}
