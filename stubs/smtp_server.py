"""Stands in for the SMTP mail server that the Amazon web-URL dialog (FormWebURL) sends its email
through (the host's SMTPClass settings point at it). It takes mail on 127.0.0.1 and keeps each
message as one .eml file in a folder, where a test can read it.

Usage: python3 stubs/smtp_server.py PORT FOLDER
"""
import os
import socketserver
import sys
import threading
import time

PORT = int(sys.argv[1])
FOLDER = sys.argv[2]
os.makedirs(FOLDER, exist_ok=True)
_count = 0
_lock = threading.Lock()


def save(sender, recipients, data):
    global _count
    with _lock:
        _count += 1
        name = os.path.join(FOLDER, "%d-%03d.eml" % (int(time.time() * 1000), _count))
    head = "X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (sender, ", ".join(recipients))
    with open(name + ".tmp", "wb") as f:
        f.write(head.encode() + data)
    os.replace(name + ".tmp", name)


class Handler(socketserver.StreamRequestHandler):
    def reply(self, text):
        self.wfile.write((text + "\r\n").encode())
        self.wfile.flush()

    def handle(self):
        self.reply("220 127.0.0.1 ESMTP stand-in")
        sender, recipients = None, []
        while True:
            line = self.rfile.readline()
            if not line:
                return
            cmd = line.decode("latin-1").rstrip("\r\n")
            verb = cmd[:4].upper()
            if verb == "EHLO":
                self.wfile.write(b"250-127.0.0.1\r\n250-AUTH LOGIN\r\n")
                self.reply("250 8BITMIME")
            elif verb == "AUTH":
                # AUTH LOGIN: any user name and password are taken; the stand-in keeps no accounts.
                for prompt in ["334 VXNlcm5hbWU6", "334 UGFzc3dvcmQ6"]:
                    self.reply(prompt)
                    self.rfile.readline()
                self.reply("235 2.7.0 Authentication successful")
            elif verb == "MAIL":
                sender, recipients = cmd.split(":", 1)[1].strip(), []
                self.reply("250 OK")
            elif verb == "RCPT":
                recipients.append(cmd.split(":", 1)[1].strip())
                self.reply("250 OK")
            elif verb == "DATA":
                if sender is None or not recipients:
                    self.reply("503 Need MAIL and RCPT first")
                    continue
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                data = []
                while True:
                    part = self.rfile.readline()
                    if not part or part in (b".\r\n", b".\n"):
                        break
                    data.append(part[1:] if part.startswith(b"..") else part)
                save(sender, recipients, b"".join(data))
                sender, recipients = None, []
                self.reply("250 OK queued")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            else:
                self.reply("502 Command not implemented")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    Server(("127.0.0.1", PORT), Handler).serve_forever()
