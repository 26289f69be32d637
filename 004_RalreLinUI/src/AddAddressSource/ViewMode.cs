/*
 * Screen modes numbered from 1, so Advanced is 2 and Result 3.
 */
namespace RalreLin.UI.AddAddressSource
{
  internal enum ViewMode
  {
    Simple = 1,
    Advanced,
    Result
  }
}
