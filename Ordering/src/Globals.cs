using System;
using CydeRex.Biz;
using CydeRex.Biz.Order;

namespace Ordering
{
    /// <summary>
    /// Constants and checks the Ordering screens share.
    /// </summary>
    public static class Globals
    {
        /// <summary>The virtual key code of the down arrow key.</summary>
        public const byte VK_DOWN = 0x28;

        /// <summary>
        /// Asks the server whether the order is still in progress, the only status in which its
        /// lines may be changed.
        /// </summary>
        public static bool IsOrderOpen(int orderId)
        {
            GetOrdHeaderRequest request = new GetOrdHeaderRequest();
            request.OrdId = orderId;
            GetOrdHeaderResponse response = WebRefHelper.OrderService.GetOrdHeader(request);
            return response.Status.Successful && response.Header.OrderStatus == OrderStatus.InProgress;
        }
    }
}
