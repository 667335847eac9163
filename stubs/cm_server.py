#!/usr/bin/env python3
# Stand-in for the channel managers' servers (ResOnline, UseROSS, Update247) and the vendor's admin server,
# which can't be had here: python3 stubs/cm_server.py [port] [data file], on 127.0.0.1.
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import quoteattr

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
with open(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), 'hotels.json')) as f:
    hotels = json.load(f)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)  # through a proxy setting the request line holds the full URL
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == '/admin/provoke.php':
            print('provoke site=%s program=%s' % (q.get('site'), q.get('program')), flush=True)
            return self.answer(200, 'OK')
        hotel = hotels.get(q.get('hotel'))
        if hotel is None:
            return self.answer(404, 'unknown hotel')
        if (q.get('user'), q.get('password')) != (hotel['user'], hotel['password']):
            return self.answer(401, 'login refused')
        self.answer(200, '<static>%s</static>' % ''.join('<%s code=%s name=%s/>' % (kind[:-1], quoteattr(code), quoteattr(name))
                                                          for kind in ('rooms', 'rates') for code, name in hotel[kind].items()))

    def answer(self, status, body):
        body = body.encode()
        self.send_response(status)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = HTTPServer(('127.0.0.1', port), Handler)
print('cm_server on 127.0.0.1:%d' % port, flush=True)
server.serve_forever()
