/*
 * Carries two colors: a base color and a second one named flash.
 */
namespace Busylight {
  class BusylightHubColorWithFlashParameter {
    public BusylightColor color { get; set; }
    public BusylightColor flash { get; set; }
  }
}
