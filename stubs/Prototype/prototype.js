// Stand-in for the Prototype JavaScript library: only Ajax.Request, the one call the pages emit.
//   new Ajax.Request(url, { method: 'post', parameters: 'a=1&b=2',
//                           onSuccess: function (transport) { ... } });
// It posts the parameters as the form-encoded body with XMLHttpRequest (asynchronous) and on a 2xx
// answer calls onSuccess with the XMLHttpRequest, whose responseText and responseXML hold the reply.
var Ajax = {
  Request: function (url, options) {
    var transport = new XMLHttpRequest();
    transport.open(options.method, url, true);
    transport.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
    transport.onreadystatechange = function () {
      if (transport.readyState == 4 && transport.status >= 200 && transport.status < 300) {
        options.onSuccess(transport);
      }
    };
    transport.send(options.parameters);
  }
};
