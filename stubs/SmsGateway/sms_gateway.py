"""Stand-in for an HTTP SMS gateway, for this project's tests and runs (SmsUploader.PostMessage).

Accepts a POST on any path, as SmsUploader sends it: recipient and text in the query (the SMS
settings' "Recipient Tag" and "Message Tag") and the text again as the ASCII body. Each message
is recorded as <folder>/<id>.txt, and the reply (text/plain) is the id it was given.
Usage: python3 sms_gateway.py FOLDER [PORT] [RECIPIENT_TAG] [MESSAGE_TAG]
(PORT 0 or missing picks a free port; tags default to "to" and "text"). Listens on 127.0.0.1
only and prints "listening <port>" once ready.
"""
import os, sys, http.server, urllib.parse

folder = sys.argv[1]
port = int(sys.argv[2]) if len(sys.argv) > 2 else 0
to_tag = sys.argv[3] if len(sys.argv) > 3 else "to"
text_tag = sys.argv[4] if len(sys.argv) > 4 else "text"
os.makedirs(folder, exist_ok=True)


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        query = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("ascii", "replace")
        msg_id = str(len(os.listdir(folder)) + 1)
        with open(os.path.join(folder, msg_id + ".txt"), "w") as f:
            f.write("to: %s\ntext: %s\nbody: %s\n" % (
                ",".join(query.get(to_tag, [])), ",".join(query.get(text_tag, [])), body))
        reply = msg_id.encode("ascii")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


server = http.server.HTTPServer(("127.0.0.1", port), Handler)
print("listening", server.server_address[1], flush=True)
server.serve_forever()
