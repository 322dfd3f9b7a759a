namespace Priveren.Web { public class Marker {} }
