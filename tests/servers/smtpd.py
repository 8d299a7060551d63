# SMTP server for the tests: aiosmtpd on 127.0.0.1 at the port given, keeping each message
# received as a file in the folder given, headed by its envelope recipients (X-RcptTo).
# Runs until its standard input is closed.
import os
import sys
import time

from aiosmtpd.controller import Controller


class Keep:
    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(sys.argv[2], "%d.eml" % time.time_ns())
        with open(name + ".tmp", "wb") as f:
            f.write(("X-RcptTo: %s\r\n" % ",".join(envelope.rcpt_tos)).encode())
            f.write(envelope.content)
        os.rename(name + ".tmp", name)
        return "250 OK"


controller = Controller(Keep(), hostname="127.0.0.1", port=int(sys.argv[1]))
controller.start()
sys.stdin.read()
controller.stop()
