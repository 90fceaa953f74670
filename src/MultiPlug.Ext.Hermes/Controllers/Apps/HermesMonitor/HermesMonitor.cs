/*
 * Registers a full-page app view named Hermes Monitor whose single route is served by the
 * HomeController in this namespace. The host reads Controllers, Id, isPartial, Name and Type from
 * these ViewBase overrides to mount it.
 */
using System;
using System.Collections.Generic;
using MultiPlug.Base.Http;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Ext.Hermes.Controllers.Apps.HermesMonitor
{
    class HermesMonitorApp : ViewBase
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
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "Hermes Monitor";
            }
        }

        public override ViewType Type
        {
            get
            {
                return ViewType.App;
            }
        }

        /// <summary>
        /// A fresh Guid is drawn each time the class is constructed, so the view's Id differs
        /// between instances.
        /// </summary>
        private readonly System.Guid m_Id = System.Guid.NewGuid();

        private readonly Controller[] m_Controllers = new Controller[] 
        {
            new HomeController()
        };

    }
}
