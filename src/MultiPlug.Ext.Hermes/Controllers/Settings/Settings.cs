/*
 * Registers the extension's settings section, named IPC HERMES 9852, as a partial view of type
 * Settings. It holds four controllers at routes "", downstream, upstream and scanstation.
 */
using System.Collections.Generic;
using MultiPlug.Base.Http;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Ext.Hermes.Controllers.Settings
{
    class SettingsApp : ViewBase
    {
        public override IEnumerable<Controller> Controllers
        {
            get
            {
                return m_Controllers;
            }
        }

        public override System.Guid Id
        {
            get
            {
                return m_Id;
            }
        }

        public override bool isPartial
        {
            get
            {
                // Unlike the two app views, this one reports isPartial as true.
                return true;
            }
        }

        public override string Name
        {
            get
            {
                return "IPC HERMES 9852";
            }
        }

        public override ViewType Type
        {
            get
            {
                return ViewType.Settings;
            }
        }

        /// <summary>
        /// A new Guid is drawn per instance, so the Id is not fixed between instances.
        /// </summary>
        private readonly System.Guid m_Id = System.Guid.NewGuid();

        /// <summary>
        /// Each controller sits in its own sub-namespace of Settings, hence the qualified names.
        /// Home.HomeController is distinct from the app home controllers of the same name.
        /// </summary>
        private readonly Controller[] m_Controllers = new Controller[]
        {
            new Home.HomeController(),
            new Downstream.DownstreamController(),
            new Upstream.UpstreamController(),
            new ScanStation.ScanStationController()
        };

	}
}
