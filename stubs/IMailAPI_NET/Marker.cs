namespace IMailAPI_NET { public class Marker {} }
