#!/usr/bin/env python3
"""Stand-in for the three web services that RESTAPI talks to, written from RESTAPI.cs:
the support server (tickets and reports, /api/v2/tickets and /api/v2/reports), the metrics
service (/api/v2/streams/{client,user_actions,applog}/record/) and the licence service
(/api/v1/installations/unredeem). It also plays a proxy that refuses to forward, so that a
test can see that a client went through its proxy.

Run:  python3 stubs/server/server.py PORT DIR
      Binds 127.0.0.1:PORT (PORT 0 picks a free port); the first stdout line is
      "listening on 127.0.0.1:PORT". Point the library at it with
      ConfigData.ServiceUrlOverride = "http://127.0.0.1:PORT". Python 3 standard library only.

Answers (state in memory, files under DIR):
- /api/v2/tickets and /api/v2/reports need an Authorization header, else 401. Every 403 they
  give is a failed ticket check; once a caller (client address) has five, they answer 429 to it.
- POST /api/v2/tickets: JSON with the requester's email, at the top ({"email": E}) or under
  "requester", "ticket" or "ticket"."requester". Opens ticket N: {"ticket":{"id":N}}. No email: 400.
- GET /api/v2/tickets?id=N&email=E: {"ticket":{"id":N,"status":"open","subject":..,"requester":{"email":E}}},
  or 403 when ticket N does not exist or E (case-insensitive) is not its requester.
- POST /api/v2/reports, JSON: an MB-Check report; its "ticket_number" must name a ticket (else 403;
  missing: 400). Stored as DIR/reports/<dw_id>.json. Answer {"group_id":G,"dw_id":D}: D new,
  G the report's "group_id" when not empty, else new.
- POST /api/v2/reports, multipart/form-data: fields ticket_number, email, report_type, group_id and
  one file part; 403 when the ticket is unknown or the email is not its requester. The file is stored
  as DIR/uploads/<dw_id>-<file name>, the fields as DIR/uploads/<dw_id>.json. Same answer as above.
- POST /api/v2/streams/<stream>/record/: a JSON body is stored as DIR/streams/<stream>/<n>.json
  (n = 1, 2, ... per stream), answer 200 {"status":"record added"}. A body that is not JSON is
  answered 200 {"status":"rejected: body is not JSON"} (PostTelemetryAsync gives false); an empty
  body 400 {"status":"rejected: empty body"} (the client throws).
- /api/v1/installations/unredeem: always 403, whatever the token (never 404: the client takes a
  404 as success).
- Proxy form (CONNECT, or an absolute URL in the request line): one JSON line appended to
  DIR/proxy.log {"method","target","proxy_authorization"}; answered 407 with a Basic challenge
  while the request has no Proxy-Authorization (so a client sends its credentials), else 502.
- Anything else: 404; a known path with another method: 405. A body cut short (the client aborted,
  e.g. CancelUploadLogFile) is dropped unanswered and nothing is stored.
"""
import json
import os
import re
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

STREAMS = ("client", "user_actions", "applog")
MAX_FAILED_CHECKS = 5


class State:
    def __init__(self, data_dir):
        self.dir = data_dir
        self.lock = threading.Lock()
        self.tickets = {}          # id (str) -> {"email", "subject"}
        self.failed = {}           # client address -> failed ticket checks
        self.next = {"ticket": 1, "group": 1, "dw": 1}
        self.stream_counts = {}

    def new_id(self, kind):
        with self.lock:
            value = self.next[kind]
            self.next[kind] += 1
            return value

    def write(self, rel_path, data):
        path = os.path.join(self.dir, rel_path)
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(data)


def find_email(body):
    """The requester's email of a ticket-creation body, wherever the caller put it."""
    if not isinstance(body, dict):
        return None
    for scope in (body, body.get("requester"), body.get("ticket"),
                  (body.get("ticket") or {}).get("requester") if isinstance(body.get("ticket"), dict) else None):
        if isinstance(scope, dict) and isinstance(scope.get("email"), str) and scope["email"].strip():
            return scope["email"].strip()
    return None


def parse_multipart(content_type, body):
    """Fields and files of a multipart/form-data body: ({name: text}, [(name, filename, ctype, bytes)])."""
    m = re.search(r'boundary="?([^";]+)"?', content_type)
    if not m:
        raise ValueError("no boundary")
    fields, files = {}, []
    segments = (b"\r\n" + body).split(b"\r\n--" + m.group(1).encode("latin-1"))
    if len(segments) < 2 or not segments[-1].startswith(b"--"):
        raise ValueError("no closing boundary")
    for seg in segments[1:-1]:
        head, _, data = seg[2:].partition(b"\r\n\r\n")
        headers = {}
        for line in head.decode("utf-8", "replace").split("\r\n"):
            key, _, value = line.partition(":")
            headers[key.strip().lower()] = value.strip()
        disposition = headers.get("content-disposition", "")
        name = re.search(r'\bname="?([^";]*)"?', disposition)
        filename = re.search(r'\bfilename="?([^";]*)"?', disposition)
        if filename:
            files.append((name.group(1) if name else "", filename.group(1), headers.get("content-type", ""), data))
        elif name:
            fields[name.group(1)] = data.decode("utf-8", "replace")
    return fields, files


def plain_id(value):
    """An id as the answers give it: a number when it is one, else the text."""
    text = str(value).strip()
    return int(text) if text.isdigit() else text


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "StandInServer/1"
    state = None

    def log_message(self, fmt, *args):
        sys.stderr.write("server.py: %s %s\n" % (self.address_string(), fmt % args))

    def reply(self, status, obj, headers=()):
        data = json.dumps(obj).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        for key, value in headers:
            self.send_header(key, value)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)

    def read_body(self):
        if "chunked" in self.headers.get("Transfer-Encoding", "").lower():
            chunks = []
            while True:
                line = self.rfile.readline()
                if not line.strip():
                    raise ConnectionError("the client closed the connection mid-body")
                size = int(line.split(b";")[0].strip(), 16)
                if size == 0:
                    while self.rfile.readline() not in (b"\r\n", b"\n", b""):
                        pass
                    return b"".join(chunks)
                chunks.append(self.read_exactly(size))
                self.rfile.readline()
        return self.read_exactly(int(self.headers.get("Content-Length") or 0))

    def read_exactly(self, size):
        data = self.rfile.read(size)
        if len(data) != size:
            raise ConnectionError("the client closed the connection mid-body")
        return data

    def handle_one_request(self):
        try:
            super().handle_one_request()
        except (ConnectionError, TimeoutError):
            self.close_connection = True  # the client went away (an aborted upload)

    def dispatch(self):
        if self.command == "CONNECT" or not self.path.startswith("/"):
            return self.proxy()
        body = self.read_body()
        url = urlsplit(self.path)
        path = "/" + url.path.strip("/")
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        post = self.command == "POST"
        if path == "/api/v1/installations/unredeem":
            return self.reply(403, {"error": "installation token refused"})
        stream = re.fullmatch(r"/api/v2/streams/([a-z_]+)/record", path)
        if stream and stream.group(1) in STREAMS:
            return self.stream_record(stream.group(1), body) if post else self.reply(405, {"error": "method not allowed"})
        if path not in ("/api/v2/tickets", "/api/v2/reports"):
            return self.reply(404, {"error": "not found"})
        if not self.headers.get("Authorization"):
            return self.reply(401, {"error": "missing Authorization header"})
        with self.state.lock:
            blocked = self.state.failed.get(self.client_address[0], 0) >= MAX_FAILED_CHECKS
        if blocked:
            return self.reply(429, {"error": "too many failed ticket checks"})
        if path == "/api/v2/tickets" and post:
            return self.create_ticket(body)
        if path == "/api/v2/tickets" and self.command == "GET":
            return self.show_ticket(query.get("id", ""), query.get("email", ""))
        if path == "/api/v2/reports" and post:
            if self.headers.get("Content-Type", "").lower().startswith("multipart/form-data"):
                return self.upload(body)
            return self.report(body)
        return self.reply(405, {"error": "method not allowed"})

    do_GET = do_POST = do_PUT = do_DELETE = do_HEAD = do_CONNECT = dispatch

    def failed_check(self, why):
        with self.state.lock:
            key = self.client_address[0]
            self.state.failed[key] = self.state.failed.get(key, 0) + 1
        self.reply(403, {"error": why})

    def ticket_matches(self, ticket_id, email=None):
        with self.state.lock:
            ticket = self.state.tickets.get(str(ticket_id).strip())
        return ticket is not None and (email is None or ticket["email"].lower() == email.strip().lower())

    def create_ticket(self, body):
        try:
            request = json.loads(body.decode("utf-8"))
        except ValueError:
            return self.reply(400, {"error": "body is not JSON"})
        email = find_email(request)
        if email is None:
            return self.reply(400, {"error": "no requester email"})
        ticket = request.get("ticket") if isinstance(request.get("ticket"), dict) else request
        ticket_id = self.state.new_id("ticket")
        with self.state.lock:
            self.state.tickets[str(ticket_id)] = {"email": email, "subject": str(ticket.get("subject", ""))}
        self.reply(201, {"ticket": {"id": ticket_id}})

    def show_ticket(self, ticket_id, email):
        if not self.ticket_matches(ticket_id, email):
            return self.failed_check("no such ticket for this requester")
        with self.state.lock:
            ticket = self.state.tickets[ticket_id.strip()]
        self.reply(200, {"ticket": {"id": plain_id(ticket_id), "status": "open", "subject": ticket["subject"],
                                    "requester": {"email": ticket["email"]}}})

    def new_ids(self, group_id):
        group = plain_id(group_id) if str(group_id or "").strip() else self.state.new_id("group")
        return group, self.state.new_id("dw")

    def report(self, body):
        try:
            report = json.loads(body.decode("utf-8"))
        except ValueError:
            return self.reply(400, {"error": "body is not JSON"})
        if not isinstance(report, dict) or not str(report.get("ticket_number") or "").strip():
            return self.reply(400, {"error": "no ticket_number"})
        if not self.ticket_matches(report["ticket_number"]):
            return self.failed_check("unknown ticket")
        group, dw_id = self.new_ids(report.get("group_id"))
        self.state.write("reports/%d.json" % dw_id, body)
        self.reply(200, {"group_id": group, "dw_id": dw_id})

    def upload(self, body):
        try:
            fields, files = parse_multipart(self.headers["Content-Type"], body)
        except ValueError:
            return self.reply(400, {"error": "bad multipart body"})
        if not fields.get("ticket_number") or not fields.get("email") or len(files) != 1:
            return self.reply(400, {"error": "ticket_number, email and one file are required"})
        if not self.ticket_matches(fields["ticket_number"], fields["email"]):
            return self.failed_check("unknown ticket or another requester")
        part, filename, content_type, data = files[0]
        group, dw_id = self.new_ids(fields.get("group_id"))
        name = "%d-%s" % (dw_id, os.path.basename(filename.replace("\\", "/")) or "file")
        self.state.write("uploads/" + name, data)
        meta = dict(fields, file=name, part=part, content_type=content_type, size=len(data))
        self.state.write("uploads/%d.json" % dw_id, json.dumps(meta, indent=1).encode("utf-8"))
        self.reply(200, {"group_id": group, "dw_id": dw_id})

    def stream_record(self, stream, body):
        if not body.strip():
            return self.reply(400, {"status": "rejected: empty body"})
        try:
            json.loads(body.decode("utf-8"))
        except ValueError:
            return self.reply(200, {"status": "rejected: body is not JSON"})
        with self.state.lock:
            n = self.state.stream_counts[stream] = self.state.stream_counts.get(stream, 0) + 1
        self.state.write("streams/%s/%d.json" % (stream, n), body)
        self.reply(200, {"status": "record added"})

    def proxy(self):
        auth = self.headers.get("Proxy-Authorization")
        line = json.dumps({"method": self.command, "target": self.path, "proxy_authorization": auth})
        with self.state.lock:
            os.makedirs(self.state.dir, exist_ok=True)
            with open(os.path.join(self.state.dir, "proxy.log"), "a") as f:
                f.write(line + "\n")
        if self.command != "CONNECT":
            self.read_body()
        self.close_connection = True
        if auth is None:
            return self.reply(407, {"error": "proxy credentials required"},
                              [("Proxy-Authenticate", 'Basic realm="stand-in"'), ("Connection", "close")])
        self.reply(502, {"error": "the stand-in does not forward"}, [("Connection", "close")])


def main():
    if len(sys.argv) != 3:
        sys.exit("usage: server.py PORT DIR")
    Handler.state = State(os.path.abspath(sys.argv[2]))
    os.makedirs(Handler.state.dir, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.daemon_threads = True
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
