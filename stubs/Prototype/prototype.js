// Stand-in for the Prototype JavaScript library: only Ajax.Request, the one call the pages emit.
//   new Ajax.Request(url, { method: 'post' | 'get', parameters: 'a=1&b=2' or { a: 1, b: 2 },
//                           onSuccess: function (transport) { ... } });
// It sends the request with XMLHttpRequest (asynchronous; a post sends the parameters as the
// form-encoded body) and on a 2xx answer calls onSuccess with the XMLHttpRequest, whose responseText
// and responseXML hold the reply.
var Ajax = {
  Request: function (url, options) {
    options = options || {};
    var method = (options.method || 'post').toUpperCase();
    var params = options.parameters || '';
    if (typeof params != 'string') {
      var pairs = [];
      for (var name in params) {
        pairs.push(encodeURIComponent(name) + '=' + encodeURIComponent(params[name]));
      }
      params = pairs.join('&');
    }
    if (method == 'GET' && params) {
      url += (url.indexOf('?') < 0 ? '?' : '&') + params;
    }
    var transport = new XMLHttpRequest();
    this.transport = transport;
    transport.open(method, url, true);
    if (method == 'POST') {
      transport.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
    }
    transport.onreadystatechange = function () {
      if (transport.readyState == 4 && transport.status >= 200 && transport.status < 300 && options.onSuccess) {
        options.onSuccess(transport);
      }
    };
    transport.send(method == 'POST' ? params : null);
  }
};
