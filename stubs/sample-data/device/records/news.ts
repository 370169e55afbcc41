sample recording: morning news
