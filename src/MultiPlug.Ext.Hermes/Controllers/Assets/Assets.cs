using System;
using System.Collections.Generic;
using MultiPlug.Base.Http;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Ext.Hermes.Controllers.Assets
{
    /// <summary>
    /// Endpoint view that serves static files under the images, css and js routes.
    /// </summary>
    class AssetsEndpoint : ViewBase
    {
        public override IEnumerable<Controller> Controllers => m_Controllers;
        public override System.Guid Id => throw new NotImplementedException();
        public override bool isPartial => throw new NotImplementedException();
        public override string Name => throw new NotImplementedException();
        public override ViewType Type => ViewType.EndPoint;

        /// <summary>
        /// One controller per asset route.
        /// </summary>
        Controller[] m_Controllers = new Controller[] 
        { 
            new ImageController(),
            new CSSController(),
            new JSController()
        };
    }
}
