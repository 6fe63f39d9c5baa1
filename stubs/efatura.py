#!/usr/bin/env python3
"""Stand-in for the e-invoice service that PublicInvoice posts to (setting EFaturaUrl):
refuses an invoice (400 and the reason) whose VergiNo is not 10 or 11 digits, whose Tutar is
not above 0, or whose IslemNo was already invoiced; else answers 200 with a new invoice id."""
import http.server, re, urllib.parse, uuid

invoiced = set()


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        form = dict(urllib.parse.parse_qsl(self.rfile.read(int(self.headers['Content-Length'])).decode()))
        tutar = form.get('Tutar', '')
        why = ('VergiNo must be 10 or 11 digits' if not re.fullmatch(r'\d{10,11}', form.get('VergiNo', ''))
               else 'Tutar must be above 0' if not re.fullmatch(r'\d+(\.\d+)?', tutar) or float(tutar) <= 0
               else 'IslemNo already invoiced' if form.get('IslemNo') in invoiced else None)
        if not why:
            invoiced.add(form.get('IslemNo'))
        body = (why or str(uuid.uuid4())).encode()
        self.send_response(400 if why else 200)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.HTTPServer(('127.0.0.1', 8085), Handler).serve_forever()
